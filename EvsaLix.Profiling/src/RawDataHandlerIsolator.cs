/*
 * Wraps a raw-data handler so that its exceptions are logged instead of propagated and it is
 * switched off after repeated failures. Each call is timed through a per-handler
 * RawDataHandlerEventSource, which Dispose releases by emitting the removed event. Once disabled,
 * the isolator sends data straight to next.
 */
using EvsaLix.Diagnostics;
using System;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public sealed class RawDataHandlerIsolator : IRawDataHandler, ISequenceable, IDisposable
    {
        private readonly IAppLogger _appLogger;
        private readonly RawDataHandlerEventSource? _eventSource;
        internal readonly IRawDataHandler _handler;

        private readonly int _maxFailureCount;
        private bool _disabled;

        private int _failures;

        public RawDataHandlerIsolator ( IRawDataHandler handler, int maxFailureCount, IAppLogger appLogger )
        {
            _handler = handler ?? throw new ArgumentNullException ( nameof ( handler ) );
            _maxFailureCount = maxFailureCount;
            _appLogger = appLogger ?? throw new ArgumentNullException ( nameof ( appLogger ) );

            _eventSource = RawDataEventSource.Log.NewHandlerSource ( handler );
            // Handlers that don't declare a Sequence are ordered Last.
            Sequence = handler is ISequenceable sequenceable ? sequenceable.Sequence : Sequence.Last;
        }

        public Sequence Sequence { get; }

        public void Dispose ()
        {
            _eventSource?.Dispose ();
        }

        public async ValueTask HandleData ( IRawData rawData, RawDataHandlerDelegate next )
        {
            // A disabled isolator still forwards to next, so handlers after this one keep
            // receiving data.
            if ( _disabled )
            {
                await next ( rawData ).ConfigureAwait ( false );
                return;
            }

            try
            {
                _eventSource?.Begin ();
                await _handler.HandleData ( rawData, next ).ConfigureAwait ( false );
                _eventSource?.End ();
            }
            catch ( OperationCanceledException )
            {
            }
            catch ( Exception exception )
            {
                // Cancellation is caught above without being counted, so only other exceptions
                // move toward the limit. With the limit of 3 used by RawDataFlowSource, the third
                // failure sets _disabled.
                _failures++;
                _appLogger.Error ( new RawDataHandlingException ( "Raw data handling failed", exception ), "Raw data handling failed" );
                if ( _failures >= _maxFailureCount )
                {
                    _disabled = true;
                    _appLogger.Error ( "Raw data handler " + _handler.GetType ().Name + " was disabled after reaching the failure limit." );
                }
            }
        }
    }
}
