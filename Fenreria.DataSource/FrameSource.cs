using System;
using System.Diagnostics;
using System.Threading;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Takes frames from the selected camera on its own thread while started: each goes to the
    /// next frame buffer slot, through the auto-exposure step and to the frame computers, until
    /// it is stopped, the camera goes off line or NumFramesToProcess frames have been handed on.
    /// </summary>
    public class FrameSource : ICapture, IConsumer, ISourceStartStop, IDisposable
    {
        private readonly ServerChangeCollection<ISourceStartStopChange> _callbacks = new ServerChangeCollection<ISourceStartStopChange>();
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly object _lock = new object();
        private Run _run;
        private Thread _thread;
        private volatile bool _threadDone;
        private long _sequenceId;

        /// <summary>
        /// One start; the thread of an earlier start ends on its own flag, so a quick restart
        /// never revives it.
        /// </summary>
        private class Run
        {
            public volatile bool Stopped;

            /// <summary>
            /// The frame thread tells listeners of the stop when it ends.
            /// </summary>
            public bool NotifyOnExit;
        }

        public FrameSource(ISupportGetInterfaceX dsTrunk)
        {
            _dsTrunk = dsTrunk;
        }

        private ISourceSelectConnect SourceSelect => _dsTrunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        public int NumFramesToProcess { get; set; }

        public ICoreLogicTrunk RawDataSourceTrunk => SourceSelect.RawDataSourceTrunk;

        /// <summary>
        /// Listeners hear of the failure (ISourceStartStopChange.SourceError); the source keeps its
        /// status.
        /// </summary>
        public void CoreErrorHandler(Exception error)
        {
            _callbacks.CallAll(cb => cb.SourceError(error));
        }

        public DataSourceStatus Status
        {
            get
            {
                // A run that stopped itself is running until its thread tells listeners so.
                var thread = _thread;
                if (_run != null || thread != null && thread != Thread.CurrentThread && thread.IsAlive && !_threadDone)
                    return DataSourceStatus.Running;
                return SourceSelect.DataSourceInfo == null ? DataSourceStatus.Invalid : DataSourceStatus.Stopped;
            }
        }

        /// <summary>
        /// Does nothing while running or without a camera on line.
        /// </summary>
        public void Start()
        {
            var rawSource = RawDataSourceTrunk?.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSource;
            if (rawSource == null || !rawSource.IsOnline)
                return;

            var buffer = _dsTrunk.GetInterface<FrameBuffer>("FRAMEBUFFER");
            var computers = _dsTrunk.GetInterface<IManageFrameComputers>("FRAME_COMPUTER_MANAGER");
            var autoX = _dsTrunk.GetInterfaceX("AUTOX") as AutoX;
            var egb = RawDataSourceTrunk.GetInterfaceX("EGB") as IEGB;
            Thread previous = _thread;
            if (previous != null && previous != Thread.CurrentThread && previous.IsAlive)
                previous.Join(TimeSpan.FromSeconds(2));

            Thread thread;
            lock (_lock)
            {
                if (_run != null)
                    return;

                var run = _run = new Run();
                _threadDone = false;
                int frameLimit = NumFramesToProcess;
                thread = _thread = new Thread(() => Acquire(run, frameLimit, rawSource, buffer, computers, autoX, egb)) { IsBackground = true, Name = "Frame source" };
            }

            // Listeners hear of the start before the first frame reaches them.
            _callbacks.CallAll(cb => cb.SourceStatusChanged(this));
            thread.Start();
        }

        /// <summary>
        /// Listeners hear of the stop once the frame in hand has been computed: at once from
        /// another thread, which waits for it, and when the frame thread is done from that thread.
        /// </summary>
        public void Stop()
        {
            Thread thread;
            bool running;
            lock (_lock)
            {
                thread = _thread;
                running = _run != null;
                if (running)
                {
                    _run.Stopped = true;
                    _run.NotifyOnExit = thread == Thread.CurrentThread;
                    _run = null;
                }
            }

            // A run that stopped itself tells its listeners when its thread ends: that is waited
            // for too, so no stop of an earlier run reaches them after this returns.
            if (thread == null || thread == Thread.CurrentThread)
                return;

            if (thread.IsAlive)
                thread.Join(TimeSpan.FromSeconds(2));
            if (running)
                _callbacks.CallAll(cb => cb.SourceStatusChanged(this));
        }

        private void Acquire(Run run, int frameLimit, IRawDataSource rawSource, FrameBuffer buffer, IManageFrameComputers computers, AutoX autoX, IEGB egb)
        {
            try
            {
                for (int count = 1; !run.Stopped && rawSource.IsOnline; count++)
                {
                    int[] raw = rawSource.GrabFrame();
                    if (run.Stopped)
                        break;

                    var frame = buffer.NextFrame();
                    frame.Fill(rawSource.FrameFormat, raw, Interlocked.Increment(ref _sequenceId), egb?.Exposure ?? -1);
                    autoX?.Process(frame);
                    computers.ComputeFrame(frame);
                    if (count == frameLimit)
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Frame source stopped: {0}", e);
                CoreErrorHandler(e);
            }

            bool notify;
            lock (_lock)
            {
                // Ended by itself: the frame limit, the camera going off line or a failure.
                if (_run == run)
                {
                    _run = null;
                    run.NotifyOnExit = true;
                }

                notify = run.NotifyOnExit;
                if (_thread == Thread.CurrentThread)
                    _threadDone = true;
            }

            if (notify)
                _callbacks.CallAll(cb => cb.SourceStatusChanged(this));
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ISourceStartStopChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ISourceStartStopChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as ISourceStartStopChange)?.SourceStatusChanged(this);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
