/*
 * Drives the frame quality step: it starts or stops continuous frame capture, captures single
 * frames and accepts the current frame into the run, each on a worker thread. Three callback
 * routers registered at construction feed state back. Source status sets IsCapturing, capture
 * status sets IsFrameAvailable, and analyzer status is split into one flag per failed check plus
 * IsFrameGood. Construction fails if any dependency is null or any component refuses its callback.
 * Only after every registration succeeds does it call EventRefresh on the start/stop source with
 * that source's router.
 */
using BeamPeek.Interfaces.ResultEngine;
using BeamPeekCommon.Routers;
using ReactiveUI;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using System;
using System.Reactive;
using System.Threading.Tasks;
using BeamPeek.Interfaces.Common.Routers;
using EvsaLix.UI.ViewModels;
using EvsaLix.Extensions;

namespace BeamPeek.UI.ViewModels
{
    public class FrameQualityStepViewModel : StepViewModel
    {
        /// <summary>
        /// Receives AcceptCurrentFrame when the user accepts the frame.
        /// </summary>
        private readonly IBeamPeekRunManager _runManager;
        private IBeamPeekFrameAnalyzer _frameAnalyzer;
        private ISourceStartStop _startStop;
        IFrameCapture _frameCapture;



        /// <summary>
        /// Backing fields for the per-check flags, all written only through UpdateStatus.
        /// </summary>
        private bool _isCandidateFrameMisaligned;
        private bool _isCandidateFrameTooBig;
        private bool _isCandidateFrameTooBright;
        private bool _isCandidateFrameTooDim;
        private bool _isCandidateFrameTooSmall;
        private bool _isCandidateFrameNotAutoX;
        private bool _isFrameGood;
        private bool _isCapturing;
        private bool _isFrameAvailable;
        private bool _isUnknown;

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="runManager"></param>
        public FrameQualityStepViewModel(IBeamPeekRunManager runManager,
                                         IBeamPeekFrameAnalyzer frameAnalyzer,
                                         ISourceStartStop sourceStartStop,
                                         IFrameCapture capture)
        {
            // A missing run manager raises InvalidOperationException, whereas the other three
            // dependencies raise ArgumentNullException.
            _runManager = runManager ??
                          throw new InvalidOperationException("FrameQualityStepViewModel failed to get IBeamPeekRunManager");
            _frameAnalyzer = frameAnalyzer ??
                throw new ArgumentNullException(nameof(frameAnalyzer));
            _startStop = sourceStartStop ??
                throw new ArgumentNullException(nameof(sourceStartStop));
            _frameCapture = capture ??
                throw new ArgumentNullException(nameof(capture));

            Name = Properties.Resources.FrameQuality.ExpandResource();
            // Each command wraps a private method that moves its blocking call onto the thread
            // pool.
            AcceptFrameCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await AcceptFrame().ConfigureAwait(continueOnCapturedContext: false);
            }).DisposeWith(this);

            ToggleCaptureCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await ToggleCapture().ConfigureAwait(false);
            });

            CaptureSingleFrameCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CaptureSingleFrame().ConfigureAwait(false);
            });

            // Registration order is start/stop, then analyzer, then capture. A refused
            // registration aborts construction before the later ones are attempted.
            SourceStartStopChangeRouter startStopChangeRouter = new SourceStartStopChangeRouter();
            startStopChangeRouter.SourceStatusChange += OnSourceStatusChange;

            if(!_startStop.AddCallback(startStopChangeRouter))
            {
                throw new InvalidOperationException("FrameQualityStepViewModel unable to add callback to ISourceStartStop");
            }

            FrameAnalyzerChangeRouter frameChangeRouter = new FrameAnalyzerChangeRouter();
            frameChangeRouter.FrameStatusChange += OnFrameStatusChange;

            if (!_frameAnalyzer.AddCallback(frameChangeRouter))
            {
                throw new InvalidOperationException("FrameQualityStepViewModel could not add callback to IBeamPeekFrameAnalyzer");
            }
            FrameCaptureChange changeRouter = new FrameCaptureChange();
            changeRouter.StatusChanged += OnCaptureStatusChange;

            if (!_frameCapture.AddCallback(changeRouter))
            {
                throw new InvalidOperationException("FrameQualityStepViewModel could not add callback to IFrameCapture");
            }
            // Runs last, after all three callbacks are in place, and passes the same router that
            // was registered with the start/stop source.
            _startStop.EventRefresh(startStopChangeRouter);
        }

        //Called when the frame capture status changes
        private void OnCaptureStatusChange(object sender)
        {
            // Notifications from any other sender type are silently ignored, unlike
            // OnFrameStatusChange, which throws.
            var capture = sender as IFrameCapture;
            if (capture == null)
                return;
            // Only AVAILABLE counts; every other capture status clears the flag.
            IsFrameAvailable =  (capture.Status == FrameCaptureStatus.AVAILABLE);
        }

        private void OnSourceStatusChange(object sender)
        {
            var devStatus = sender as ISourceStartStop;
            if (devStatus == null)
            {
                return;
            }
            // Capturing means the source reports LIVE; any other status reads as not capturing.
            IsCapturing = devStatus.Status == Fenreria.Interfaces.DataSourceManager.DataSourceStatus.LIVE;

        }

        /// <summary>
        /// Indicates if running for the current frame
        /// </summary>
        public bool IsCapturing
        {
            get { return _isCapturing; }
            private set { this.UpdateProperty(ref _isCapturing, value); }

        }

        public ReactiveCommand<Unit, Unit> ToggleCaptureCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> AcceptFrameCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> CaptureSingleFrameCommand { get; private set; }


        private async Task AcceptFrame()
        {
            await Task.Run(() =>
            {
                // The blocking run-manager call is moved off the calling thread.
                // ConfigureAwait(false) means the continuation does not return to the UI thread.
                this._runManager.AcceptCurrentFrame();

            })
            .ConfigureAwait(false);
        }

        private async Task ToggleCapture()
        {
            // The choice uses the source's status at call time, not IsCapturing. LIVE stops
            // capture, and any other status starts continuous capture.
            if (_startStop.Status == DataSourceStatus.LIVE)
            {
                await Task.Run(() =>
                {
                    this._frameCapture.Stop();
                }).ConfigureAwait(false);
            }
            else
            {
                // Start continuous mode for capturing the current frame.
                await Task.Run(() =>
                {
                    // autoStop is passed as false. In this class, capture is stopped through the
                    // LIVE branch above on the next toggle.
                    this._frameCapture.StartContinousCapture(autoStop: false);
                }).ConfigureAwait(false);
            }
        }

        private async Task CaptureSingleFrame()
        {
            await Task.Run(() =>
            {
                // The capture call runs on the thread pool, so the caller's thread is not blocked
                // while the frame is taken.
                return this._frameCapture.CaptureSingleFrame();

            })
            .ConfigureAwait(false);
        }

        /// <summary>
        /// If true, all Frame Analyzer tests have passed, false otherwise
        /// </summary>
        public bool IsFrameGood
        {
            get { return _isFrameGood; }
            private set { this.UpdateProperty(ref _isFrameGood, value); }
        }

        /// <summary>
        /// True only while the capture component reports AVAILABLE.
        /// </summary>
        public bool IsFrameAvailable
        {
            get { return _isFrameAvailable; }
            private set
            {
                this.UpdateProperty(ref _isFrameAvailable, value);
            }
        }

        public bool IsCandidateFrameTooBig
        {
            get { return _isCandidateFrameTooBig; }
            private set
            {
                this.UpdateProperty(ref _isCandidateFrameTooBig, value);
            }
        }

        public bool IsCandidateFrameTooSmall
        {
            get { return _isCandidateFrameTooSmall; }
            private set
            {
                this.UpdateProperty(ref _isCandidateFrameTooSmall, value);
            }
        }

        public bool IsCandidateFrameTooBright
        {
            get { return _isCandidateFrameTooBright; }
            private set
            {
                this.UpdateProperty(ref _isCandidateFrameTooBright, value);
            }
        }

        public bool IsCandidateFrameTooDim
        {
            get { return _isCandidateFrameTooDim; }
            private set
            {
                this.UpdateProperty(ref _isCandidateFrameTooDim, value);
            }
        }
        /// <summary>
        /// Frame is marked as misaligned (off center) true/false
        /// </summary>
        public bool IsCandidateFrameMisaligned
        {
            get { return _isCandidateFrameMisaligned; }
            private set
            {
                this.UpdateProperty(ref _isCandidateFrameMisaligned, value);
            }
        }
        /// <summary>
        /// Camera not in autox mode
        /// </summary>
        public bool IsCandidateFrameNotAutoX
        {
            get { return _isCandidateFrameNotAutoX; }
            private set { this.UpdateProperty(ref _isCandidateFrameNotAutoX, value); }

        }
        /// <summary>
        /// Set when the analyzer reports VALUE_UNKNOWN. An unknown status also makes IsFrameGood
        /// false.
        /// </summary>
        public bool IsUnknown
        {
            get { return _isUnknown; }
            private set { this.UpdateProperty(ref _isUnknown, value); }
        }

        private void UpdateStatus(FrameStatus frameStatus)
        {
            // Each flag mirrors one FrameStatus bit, so several can be true at once. Example: a
            // status combining INVALID_FRAME_TOO_DIM and INVALID_FRAME_DECENTER sets
            // IsCandidateFrameTooDim and IsCandidateFrameMisaligned and makes IsFrameGood false.
            IsCandidateFrameNotAutoX = frameStatus.HasFlag(FrameStatus.INVALID_FRAME_AUTOX);
            IsCandidateFrameTooBright = frameStatus.HasFlag(FrameStatus.INVALID_FRAME_TOO_FULL);
            IsCandidateFrameTooDim = frameStatus.HasFlag(FrameStatus.INVALID_FRAME_TOO_DIM);
            IsCandidateFrameMisaligned = frameStatus.HasFlag(FrameStatus.INVALID_FRAME_DECENTER);
            IsCandidateFrameTooBig = frameStatus.HasFlag(FrameStatus.INVALID_FRAME_TOO_BIG_POINTS);
            IsCandidateFrameTooSmall = frameStatus.HasFlag(FrameStatus.INVALID_FRAME_TOO_SMALL_POINTS);
            IsUnknown = frameStatus.HasFlag(FrameStatus.VALUE_UNKNOWN);
            // True only when none of the seven flags is set. It is computed after they are
            // assigned, so it always reflects the same status.
            this.IsFrameGood = !(IsCandidateFrameNotAutoX ||
                                 IsCandidateFrameTooBright ||
                                 IsCandidateFrameTooDim ||
                                 IsCandidateFrameMisaligned ||
                                 IsCandidateFrameTooBig ||
                                 IsCandidateFrameTooSmall || 
                                 IsUnknown);
    
        }

        private void OnFrameStatusChange(object sender)
        {
            var frameChange = sender as IBeamPeekFrameAnalyzer;
            if (frameChange == null)
            {
                // A sender that is not the frame analyzer raises an exception, so a misrouted
                // notification shows up immediately.
                throw new InvalidOperationException("Sender must be of type IBeamPeekFrameAnalyzer");
            }

            // Reads the analyzer's current Status on each notification; the event carries no data
            // of its own.
            UpdateStatus(frameChange.Status);
        }

     }
}
