/*
 * Composes a fixed list of processed-data handlers, each wrapped in a
 * ProcessedDataHandlerIsolator, into one delegate that runs them in list order, each receiving the
 * rest of the chain as its next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;

namespace EvsaLix.Profiling
{
    public sealed class ChainingProcessedDataHandler : IProcessedDataHandler
    {
        private readonly ProcessedDataHandlerDelegate _delegateChain;

        public ChainingProcessedDataHandler(IAppLogger appLogger, IReadOnlyList<IProcessedDataHandler> handlers)
        {
            // For [A, B], reversing gives [B, A]; folding yields data => A(data, data => B(data,
            // Empty)).
            _delegateChain = handlers.Select(h => new ProcessedDataHandlerIsolator(h, 3, appLogger: appLogger)).
                Reverse().
                Aggregate(ProcessedDataHandler.Empty, (next, handler) => data => handler.HandleData(data, next));
        }

        public ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
        {
            return _delegateChain(processedData);
        }
    }
}
