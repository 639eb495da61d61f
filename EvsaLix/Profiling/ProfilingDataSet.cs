using System;
using EvsaLix.Results;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// A processed frame with the results computed from it. Owns its handle on the data.
    /// </summary>
    public sealed class ProfilingDataSet : IDisposable
    {
        public ProfilingDataSet(IProcessedData processedData, IResultValueCollection results)
        {
            ProcessedData = processedData ?? throw new ArgumentNullException(nameof(processedData));
            Results = results;
        }

        public IProcessedData ProcessedData { get; }

        public IResultValueCollection Results { get; }

        public ProfilingDataSet Borrow() => new ProfilingDataSet(ProcessedData.Borrow(), Results);

        public void Dispose() => ProcessedData.Dispose();
    }
}
