using System;
using System.Diagnostics;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// The auto-exposure loop: while on, each frame's peak goes to the exposure calculator the
    /// trunk holds under EG_CALCULATOR until it reports OK; from then on frames are marked Done.
    /// A loop that had to start the source stops it again when it ends.
    /// </summary>
    public class AutoX : IAutoX
    {
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly object _lock = new object();
        private IAutoXCalculator _calculator;
        private bool _on;
        private bool _done;
        private bool _startedSource;

        public AutoX(ISupportGetInterfaceX dsTrunk)
        {
            _dsTrunk = dsTrunk;
            // Found here, so the frame thread never asks the trunk.
            _source = dsTrunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE");

            // Once another caller has stopped the source it started, a later start is not the
            // loop's to stop.
            var router = new SourceStartStopChangeRouter();
            router.SourceStatusChange += s =>
            {
                lock (_lock)
                    _startedSource &= _source.Status == DataSourceStatus.Running;
            };
            _source.AddCallback(router);
        }

        private readonly ISourceStartStop _source;

        public bool AutoXEnabled { get; set; }

        public bool AutoXOn
        {
            get { lock (_lock) return _on; }
        }

        public void ToggleStart()
        {
            bool stop = false, start = false;
            lock (_lock)
            {
                if (_on)
                {
                    stop = Finish();
                }
                else if (AutoXEnabled && (_calculator = _dsTrunk.GetInterfaceX("EG_CALCULATOR") as IAutoXCalculator) != null)
                {
                    _on = true;
                    _done = false;
                    start = _startedSource = _source.Status != DataSourceStatus.Running;
                }
            }

            StopSourceIf(stop);
            if (start)
                _source.Start();
        }

        /// <summary>
        /// One step on the frame thread, before the frame computers see the frame.
        /// </summary>
        internal void Process(Frame frame)
        {
            lock (_lock)
            {
                if (!_on)
                {
                    frame.AutoX = _done ? ProcessingStatus.Done : ProcessingStatus.OK;
                    return;
                }

                var status = ProcessingStatus.OK;
                try
                {
                    _calculator.Calculate(frame.Peak, out status);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Auto exposure stopped: {0}", e.Message);
                    frame.AutoX = ProcessingStatus.OK;
                    StopSourceIf(Finish());
                    return;
                }

                _done = status == ProcessingStatus.OK;
                frame.AutoX = _done ? ProcessingStatus.Done : status;
                if (_done)
                    StopSourceIf(Finish());
            }
        }

        /// <summary>
        /// Ends the loop; true when the loop had started the source.
        /// </summary>
        private bool Finish()
        {
            _on = false;
            bool startedSource = _startedSource;
            _startedSource = false;
            return startedSource;
        }

        /// <summary>
        /// Stopping from the frame thread returns at once; from another thread it waits for the
        /// frame in hand, which may need this lock, so callers there must not hold it.
        /// </summary>
        private void StopSourceIf(bool startedSource)
        {
            if (startedSource)
                _source.Stop();
        }
    }
}
