/*
 * Folds a list of raw-data handlers, each wrapped in a RawDataHandlerIsolator, into one delegate
 * that calls them in list order, ending at RawDataHandler.Empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;

namespace EvsaLix.Profiling
{
    public sealed class ChainingRawDataHandler : IRawDataHandler
    {
        private readonly RawDataHandlerDelegate _delegateChain;

        public ChainingRawDataHandler(IReadOnlyList<IRawDataHandler> handlers, IAppLogger appLogger)
        {
            _delegateChain = handlers
                .Select(h => new RawDataHandlerIsolator(h, 3, appLogger: appLogger))
                .Reverse()
                .Aggregate(RawDataHandler.Empty, (next, handler) => data => handler.HandleData(data, next));
        }

        public async ValueTask HandleData(IRawData rawData, RawDataHandlerDelegate next)
        {
            await _delegateChain(rawData).ConfigureAwait(false);
            // The outer next runs only after the whole inner chain has completed, with the same
            // rawData.
            await next(rawData).ConfigureAwait(false);
        }
    }
}
