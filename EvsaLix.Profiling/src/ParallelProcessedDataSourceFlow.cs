/*
 * Acts as a processed-data handler that fans each item out to its subscribed handlers, calling
 * them one after another through a SequencedSubscriberList and awaiting the whole sequence before
 * returning.
 */
using System;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public sealed class ParallelProcessedDataSourceFlow
        : IProcessedDataFlow, IProcessedDataHandler
    {
        private readonly SequencedSubscriberList<IProcessedDataHandler> _subscriberList;

        public ParallelProcessedDataSourceFlow()
        {
            _subscriberList = new SequencedSubscriberList<IProcessedDataHandler>();
        }

        public async ValueTask DisposeAsync()
        {
            await _subscriberList.DisposeAsync().ConfigureAwait(false);

        }

        public Task<IAsyncDisposable> Subscribe(IProcessedDataHandler handler)
        {
            return _subscriberList.Subscribe(handler);
        }

        public async ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
        {
            using var pdToSend = processedData.Borrow();
            // Each subscriber gets the same next delegate; this method does not call next itself,
            // so continuing the pipeline is up to the subscribers.
            await _subscriberList.AccessSubscribersInSequence(h => h.HandleData(processedData, next)).ConfigureAwait(false);
        }
    }
}
