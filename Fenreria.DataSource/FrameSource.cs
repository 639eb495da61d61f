using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Takes frames from the selected camera on its own thread while started: each has the
    /// calibration's baseline taken off, is summed and averaged by the processor, passes the video
    /// trigger, goes to the next frame buffer slot, through the auto-exposure step and to the frame
    /// computers, until it is stopped, the camera goes off line or NumFramesToProcess frames have
    /// been handed on. The capture rate is the frames handed on in the last second.
    /// </summary>
    public class FrameSource : ICapture, IConsumer, ISourceStartStop, IDisposable
    {
        private readonly ServerChangeCollection<ISourceStartStopChange> _callbacks = new ServerChangeCollection<ISourceStartStopChange>();
        private readonly ServerChangeCollection<ICaptureChange> _captureCallbacks = new ServerChangeCollection<ICaptureChange>();
        private readonly ServerChangeCollection<ICaptureRateChange> _rateCallbacks = new ServerChangeCollection<ICaptureRateChange>();
        private readonly Queue<DateTime> _handedOn = new Queue<DateTime>();
        private int _numFramesToProcess;
        private int _captureRate;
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

        public int NumFramesToProcess
        {
            get => _numFramesToProcess;
            set
            {
                _numFramesToProcess = value;
                _captureCallbacks.CallAll(cb => cb.NumFramesToProcessChanged(this));
            }
        }

        /// <summary>
        /// A frame of the camera's current format as the buffer holds it: one int a pixel.
        /// </summary>
        public ulong BufferedFrameSize
        {
            get
            {
                var format = (RawDataSourceTrunk?.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource)?.CurrentFrameFormat;
                return format == null ? 0 : (ulong)format.Width * (ulong)format.Height * sizeof(int);
            }
        }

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

            var steps = new Steps
            {
                Buffer = _dsTrunk.GetInterface<FrameBuffer>("FRAMEBUFFER"),
                Computers = _dsTrunk.GetInterface<IManageFrameComputers>("FRAME_COMPUTER_MANAGER"),
                AutoX = _dsTrunk.GetInterfaceX("AUTOX") as AutoX,
                Egb = RawDataSourceTrunk.GetInterfaceX("EGB") as IEGB,
                Ultracal = _dsTrunk.GetInterfaceX(DataSourceInterfaces.IUltracal.ToString()) as Ultracal,
                Processor = _dsTrunk.GetInterfaceX(DataSourceInterfaces.IDSProcessorTrunk.ToString()) as FrameProcessor,
                VideoTrigger = _dsTrunk.GetInterfaceX(DataSourceInterfaces.IDataSourceHW2CoreLogicTrigger.ToString()) as VideoTrigger,
            };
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
                thread = _thread = new Thread(() => Acquire(run, frameLimit, rawSource, steps)) { IsBackground = true, Name = "Frame source" };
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

        /// <summary>
        /// What a frame passes through on its way from the camera to the frame computers.
        /// </summary>
        private class Steps
        {
            public FrameBuffer Buffer;
            public IManageFrameComputers Computers;
            public AutoX AutoX;
            public IEGB Egb;
            public Ultracal Ultracal;
            public FrameProcessor Processor;
            public VideoTrigger VideoTrigger;
        }

        private void Acquire(Run run, int frameLimit, IRawDataSource rawSource, Steps steps)
        {
            try
            {
                int count = 0;
                while (!run.Stopped && rawSource.IsOnline)
                {
                    var format = rawSource.CurrentFrameFormat;
                    int[] raw = rawSource.GrabFrame();
                    if (run.Stopped)
                        break;
                    if (raw == null || steps.VideoTrigger?.Passes(raw, format.BitsPerPixel) == false)
                        continue;

                    raw = steps.Ultracal?.Process(raw, format.BitsPerPixel) ?? raw;
                    int extraBits = 0;
                    if (steps.Processor != null && !steps.Processor.Process(raw, out raw, out extraBits))
                        continue;

                    var frame = steps.Buffer.NextFrame();
                    frame.Fill(format, raw, Interlocked.Increment(ref _sequenceId), steps.Egb?.Exposure ?? -1, extraBits, rawSource.Gamma);
                    steps.Buffer.FrameServed();
                    steps.AutoX?.Process(frame);
                    steps.Computers.ComputeFrame(frame);
                    CountHandedOn(DateTime.UtcNow);
                    if (++count == frameLimit)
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

            CountHandedOn(null);
            if (notify)
                _callbacks.CallAll(cb => cb.SourceStatusChanged(this));
        }

        /// <summary>
        /// Counts a frame handed on at the time, or ends the counting (null); listeners hear of
        /// each change of the rate.
        /// </summary>
        private void CountHandedOn(DateTime? time)
        {
            int rate;
            lock (_handedOn)
            {
                if (time == null)
                {
                    _handedOn.Clear();
                }
                else
                {
                    _handedOn.Enqueue(time.Value);
                    while (_handedOn.Peek() < time.Value.AddSeconds(-1))
                        _handedOn.Dequeue();
                }

                if (_handedOn.Count == _captureRate)
                    return;

                rate = _captureRate = _handedOn.Count;
            }

            _rateCallbacks.CallAll(cb => cb.CaptureRateChanged(rate));
        }

        /// <summary>
        /// Takes status (ISourceStartStopChange), capture (ICaptureChange) and capture rate
        /// (ICaptureRateChange) callbacks.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ISourceStartStopChange) | _captureCallbacks.AddCallback(callback as ICaptureChange)
                | _rateCallbacks.AddCallback(callback as ICaptureRateChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ISourceStartStopChange) | _captureCallbacks.RemoveCallback(callback as ICaptureChange)
                | _rateCallbacks.RemoveCallback(callback as ICaptureRateChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as ISourceStartStopChange)?.SourceStatusChanged(this);
            (callback as ICaptureChange)?.NumFramesToProcessChanged(this);
            (callback as ICaptureRateChange)?.CaptureRateChanged(_captureRate);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
