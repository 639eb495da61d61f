/*
 * Base class for raw data sources. Subclasses call PushDataAsync for each item, which brackets
 * delivery with the send events, counts the item for the capture rate and passes it to the
 * subscribed handlers. Subscribe wraps each handler in a RawDataHandlerIsolator before registering
 * it. The capture rate comes from the owned RateCounter, either on demand or through its change
 * event.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.DataSource;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
    public abstract class RawDataFlowSource : DataFlowSource<IRawDataHandler>, IRawDataFlow, ICaptureRate
    {
        private readonly IAppLogger _appLogger;
        private readonly RateCounter _rateCounter;

        protected RawDataFlowSource ( IAppLogger appLogger, ITimerFactory timerFactory )
        {
            _appLogger = appLogger ?? throw new ArgumentNullException ( nameof ( appLogger ) );
            _rateCounter = new RateCounter ( timerFactory );
        }

        public event EventHandler<RateChangeEventArgs> CaptureRateChanged
        {
            add { _rateCounter.RateChanged += value; }
            remove { _rateCounter.RateChanged -= value; }
        }

        public Task<Rate> GetCaptureRate ()
        {
            // Returns an already-completed task holding the rates computed at the last timer tick,
            // not a freshly measured value.
            return Task.FromResult ( new Rate ( _rateCounter.OneSecondRate, _rateCounter.ThreeSecondRate, _rateCounter.FiveSecondRate ) );
        }

        public Task<IAsyncDisposable> Subscribe ( IRawDataHandler handler )
        {
            // The isolator disables the handler after 3 failed calls, and from then on data passes
            // straight to next without reaching it.
            return SubscribeHandler ( new RawDataHandlerIsolator ( handler, 3, _appLogger ) );
        }

        protected async ValueTask PushDataAsync ( IRawData rawData )
        {
            RawDataEventSource.Log.RawDataSendBegin ();
            _rateCounter.Increment ();
            await PushToHandlers ( h => h.HandleData ( rawData, RawDataHandler.Empty ) ).ConfigureAwait ( false );
            RawDataEventSource.Log.RawDataSendEnd ();
        }
    }
}
