/*
 * Captures a usable frame by registering itself with the frame computer manager and starting the
 * data source. It then judges each received frame against the frame analyzer's status.
 * ReceiveFrame stores the candidate, and ComputeFrame decides whether it counts. Source status
 * changes, delivered through a router, reset state when the source starts and finish the capture
 * when it stops. Single-frame capture is awaited on a ManualResetEvent with a five-second timeout.
 * Continuous capture can auto-stop after two consecutive OK analyzer statuses, then recompute that
 * frame. Status transitions notify IFrameCaptureChange listeners.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.ResultEngine
{
    public class FrameCapture : IFrameCapture, IFrameComputer
    {
        private readonly ServerChangeCollection<IFrameCaptureChange> _callbacks = new ServerChangeCollection<IFrameCaptureChange>();

        private readonly ISupportGetInterfaceX _resultEngine;
        private readonly IManageFrameComputers _fcm;
        private readonly ISourceStartStop _sst;
        private IBeamPeekFrameAnalyzer _frameAnalyzer;
        private readonly ICapture _capture;
        private readonly IFrameBuffer _buffer;
        private readonly SourceStartStopChangeRouter _sourceStartStopRouter;
        /// <summary>
        /// Set in ComputeFrame, and read by CaptureSingleFrame and FinishCapture to decide success
        /// or the Captured status.
        /// </summary>
        private bool _capturedFrame;
        private FrameCaptureStatus _status;
        /// <summary>
        /// Signalled when a frame is accepted or a capture finishes. It is reset when the source
        /// enters Running.
        /// </summary>
        private ManualResetEvent _waitingForFrame = new ManualResetEvent(false);
        /// <summary>
        /// Analyzer status of the previous computed frame, used by auto-stop to require two OK
        /// frames in a row.
        /// </summary>
        private FrameStatus _lastFrameStatus;
        private bool _autoStop;
        private bool _skipFirstFrame;

        /// <summary>
        /// Buffer frame number at which auto-stop fired; 0 means none is recorded.
        /// </summary>
        private int _goodFrameIndex;

        /// <summary>
        /// Resolves all trunk services eagerly, throwing on any missing one, and subscribes to
        /// source start/stop changes. The frame analyzer is left for lazy lookup.
        /// </summary>
        public FrameCapture(ISupportGetInterfaceX resultEngine)
        {
            _resultEngine = resultEngine ?? throw new InvalidOperationException("FrameCapture failed to get result engine");
            var dsTrunk = _resultEngine.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX ?? throw new InvalidOperationException("FrameCapture failed to get data source trunk");
            _fcm = dsTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputers ?? throw new InvalidOperationException("FrameCapture failed to get IManageFrameComputers");
            _sst = dsTrunk.GetInterfaceX("START_STOP_SOURCE") as ISourceStartStop ?? throw new InvalidOperationException("FrameCapture failed to get ISourceStartStop");
            _capture = dsTrunk.GetInterfaceX("CAPTURE") as ICapture ?? throw new InvalidOperationException("FrameCapture failed to get ICapture");
            _buffer = dsTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer ?? throw new InvalidOperationException("FrameCapture failed to get IFrameBuffer");

            _sourceStartStopRouter = new SourceStartStopChangeRouter();
            _sourceStartStopRouter.SourceStatusChange += OnSourceStatusChange;
            _sst.AddCallback(_sourceStartStopRouter);
        }

        public FrameCaptureStatus Status
        {
            get => _status;
            // Listeners hear StatusChange only on an actual transition.
            private set
            {
                if (_status == value)
                {
                    return;
                }
                _status = value;
                _callbacks.CallAll(cb => { cb.StatusChange(this); });
            }
        }

        /// <summary>
        /// Set by ReceiveFrame and cleared to null when the source enters Running.
        /// </summary>
        public IFrame FrameCandidate { get; private set; }

        //need to compute before core compute to ensure we can processs the candidate frame for centroid/z-location
        //if we wait for core compute to process our "good" frame, we won't have this data
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.Custom1;

        /// <summary>
        /// With auto-stop, the buffer is sized to the write-protected frames plus two; three
        /// protected frames give five. The first computed frame is always skipped in this mode.
        /// </summary>
        public void StartContinousCapture(bool autoStop = false)
        {
            _autoStop = autoStop;
            if (_autoStop)
            {
                _buffer.NumFrames = _buffer.WriteProtectList.Count + 2;
            }

            _skipFirstFrame = true;
            StartCapture(FrameCount.Infinite);
        }

        /// <summary>
        /// Returns false if the capture could not start. On a timeout it stops the source and
        /// relies on the resulting status change to finish the capture. It returns whether a frame
        /// was accepted, not whether the wait was signalled.
        /// </summary>
        public async Task<bool> CaptureSingleFrame()
        {
            _skipFirstFrame = false;

            if (!StartCapture(new FrameCount(1)))
            {
                return false;
            }

            // The blocking wait runs on a pool thread so that the caller's thread is not held.
            bool signalled = await Task.Run(() => _waitingForFrame.WaitOne(TimeSpan.FromSeconds(5)));
            if (!signalled)
            {
                _sst.Stop();
            }

            return _capturedFrame;
        }

        private bool StartCapture(FrameCount numberOfFrames)
        {
            // Refuses to start while a capture is already running or the source is paused.
            if (Status == FrameCaptureStatus.Capturing || _sst.Status == DataSourceStatus.Paused)
            {
                return false;
            }

            // If this stop's notification arrives before Status becomes Capturing,
            // OnSourceStatusChange does not treat it as the end of this capture.
            if (_sst.Status == DataSourceStatus.Running)
            {
                _sst.Stop();
            }

            Status = FrameCaptureStatus.Capturing;
            // One frame for single capture, or the Infinite count's value for continuous capture.
            // FinishCapture sets it back to 0.
            _capture.NumFramesToProcess = numberOfFrames.Value;
            FrameAnalyzer.Start();
            _fcm.AddFrameComputer(this);
            _sst.Start();

            return true;
        }

        /// <summary>
        /// A candidate counts once one exists and the analyzer has left Initializing. Under
        /// auto-stop, frames with statuses Initializing, OK and OK stop on the third, recording its
        /// buffer number. The previous status is updated only when no stop fires.
        /// </summary>
        public void ComputeFrame()
        {
            if (_skipFirstFrame)
            {
                _lastFrameStatus = FrameStatus.Initializing;
                _skipFirstFrame = false;
                return;
            }
            _capturedFrame = FrameCandidate != null && FrameAnalyzer.Status != FrameStatus.Initializing;
            if (_capturedFrame)
            {
                _waitingForFrame.Set();
            }
            if (_autoStop)
            {
                if (_lastFrameStatus == FrameStatus.OK && FrameAnalyzer.Status == FrameStatus.OK)
                {
                    _goodFrameIndex = _buffer.CurrentFrameNum;
                    _fcm.StopFrames();
                }
                else
                {
                    _lastFrameStatus = FrameAnalyzer.Status;
                }
            }
        }

        public void ReceiveFrame(IFrame frame)
        {
            FrameCandidate = frame;
        }

        /// <summary>
        /// Entering Running resets the candidate, flag and event. If no capture of this class is in
        /// progress, Status becomes Off.
        /// </summary>
        private void OnSourceStatusChange(object sender)
        {
            if (!(sender is ISourceStartStop))
            {
                throw new InvalidOperationException("FrameCapture called by invalid caller");
            }

            if (_sst.Status == DataSourceStatus.Running)
            {
                if (Status != FrameCaptureStatus.Capturing)
                {
                    Status = FrameCaptureStatus.Off;
                }
                ResetCapturedFrame();
            }

            // Leaving Running during a capture ends it. Under auto-stop it first recomputes the
            // recorded good frame.
            if (_sst.Status != DataSourceStatus.Running && Status == FrameCaptureStatus.Capturing)
            {
                if (_autoStop)
                {
                    GoToLastGoodFrame();
                }
                FinishCapture();
            }
        }

        private void ResetCapturedFrame()
        {
            FrameCandidate = null;
            _capturedFrame = false;
            _lastFrameStatus = FrameStatus.Initializing;
            _waitingForFrame.Reset();
        }

        /// <summary>
        /// Clears auto-stop, unregisters from the frame computer manager and sets Captured or Off.
        /// It then signals the event so that a waiting CaptureSingleFrame is released.
        /// </summary>
        private void FinishCapture()
        {
            _autoStop = false;
            FrameAnalyzer.Stop();
            _fcm.RemoveFrameComputer(this);
            Status = (_capturedFrame) ? FrameCaptureStatus.Captured : FrameCaptureStatus.Off;
            _waitingForFrame.Set();
            if (_capture.NumFramesToProcess != 0)//set to 0 to capture infinitely
            {
                _capture.NumFramesToProcess = 0;
            }
        }

        /// <summary>
        /// Recomputes only when a good frame was recorded and it is not already the current frame.
        /// The index is cleared either way.
        /// </summary>
        private void GoToLastGoodFrame()
        {
            if (_goodFrameIndex > 0 && _goodFrameIndex != _buffer.CurrentFrameNum)
            {
                _fcm.ComputeFrame(_buffer.GetFrame(_goodFrameIndex));
            }
            _goodFrameIndex = 0;
        }

        /// <summary>
        /// Only stops the frame flow. The capture itself is finished in OnSourceStatusChange once
        /// the source is no longer running.
        /// </summary>
        public void Stop()
        {
            if (Status == FrameCaptureStatus.Capturing)
            {
                _fcm.StopFrames();
            }
        }

        private IBeamPeekFrameAnalyzer FrameAnalyzer => _frameAnalyzer ?? (_frameAnalyzer = _resultEngine.GetInterfaceX("FRAME_ANALYZER") as IBeamPeekFrameAnalyzer ?? throw new InvalidOperationException("FrameCapture"));

        public string UniqueKey => Guid.NewGuid().ToString();

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IFrameCaptureChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IFrameCaptureChange);
        }

        /// <summary>
        /// Sends the current status to one listener. Any other callback type throws.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IFrameCaptureChange cb)
            {
                cb.StatusChange(this);
                return;
            }
            throw new InvalidOperationException("Invalid callback passed to FrameCapture event refresh");
        }
    }
}
