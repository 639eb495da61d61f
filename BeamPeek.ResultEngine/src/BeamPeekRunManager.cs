/*
 * Runs a manual caustic measurement as a loop of two waits. The first waits for AcceptPosition to
 * supply a new Z location, the second for AcceptCurrentFrame to add caustic data at that location
 * once continuous capture has stopped. Status follows the selected data source and the run's
 * progress, and SequenceState shows which wait is active. FinishAvailable turns true once the run
 * is busy, the curve fit is available and at least five Z locations are stored. Each property
 * change notifies IRunManagerChange callbacks. The loop ends through FinishRun, AbortRun, a
 * data-source change while busy, or cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.ResultEngine
{
    public sealed class BeamPeekRunManager : IBeamPeekRunManager
    {
        /// <summary>
        /// Minimum number of stored Z locations before FinishAvailable can turn true and before
        /// FinishRun finishes instead of aborting.
        /// </summary>
        private const int COUNT_DOWN_TO_CALCULATION = 5;

        private readonly IFrameCapture _capture;
        private readonly IBPCurveFitNotifier _curveFitNotifier;
        private readonly ICausticDataManager _causticDataManager;
        private RunStatus _status;
        private ServerChangeCollection<IRunManagerChange> _callbacks =
                new ServerChangeCollection<IRunManagerChange>();
        /// <summary>
        /// Serializes Status transitions made from the run task and from callers of AbortRun and
        /// FinishRun.
        /// </summary>
        private readonly object _runStatusLock = new object();
        private RunSequenceState _runSequenceState;
        private bool _finishAvailable;
        /// <summary>
        /// Auto-reset events end the polling waits in CaptureFrame and GetManualZLocation; each Set
        /// releases one wait.
        /// </summary>
        private readonly AutoResetEvent _frameCaptured = new AutoResetEvent(false);
        private readonly AutoResetEvent _zLocationAccepted = new AutoResetEvent(false);

        private readonly ManualResetEventSlim _frameAccepted = new ManualResetEventSlim(false);

        /// <summary>
        /// Create a new instance of the <see cref="BeamPeekRunManager"/> class.
        /// </summary>
        /// <param name="resultEngine"></param>
        public BeamPeekRunManager(ISupportGetInterfaceX resultEngine)
        {
            // Status stays DataSourceUnavailable until the data-source callback reports a selected
            // source.
            Status = RunStatus.DataSourceUnavailable;
            _capture = resultEngine.GetInterfaceX("FRAME_CAPTURE") as IFrameCapture
                ?? throw new InvalidOperationException(
                    "BeamPeekRunManager can't locate IFrameCapture");

            var trunk = resultEngine.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX
                ?? throw new InvalidOperationException(
                    "BeamPeekRunManager can't locate data source trunk");

            _curveFitNotifier = resultEngine.GetInterfaceX("CURVE_FIT_NOTIFIER") as IBPCurveFitNotifier
                ?? throw new InvalidOperationException(
                    "BeamPeekRunManager can't locate IBPCurveFitNotifier");

            _causticDataManager = resultEngine.GetInterfaceX("CAUSTIC_DATA_MANAGER") as ICausticDataManager
                ?? throw new InvalidOperationException(
                    "BeamPeekRunManager can't locate ICausticDataManager");

            var ssc = trunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISourceSelectConnect
                ?? throw new InvalidOperationException(
                    "BeamPeekRunManager can't locate ISourceSelectConnect");

            var dsChanged = new DataSourceChangeRouter();
            dsChanged.DSChanged += R_DSChanged;
            // After registration, EventRefresh makes R_DSChanged run once right away, setting
            // Status from the currently selected data source.
            if (!((ISupportServerChange)ssc).AddCallback(dsChanged))
            {
                throw new InvalidOperationException(
                    "BeamPeekRunManager can't locate ISourceSelectConnect");
            }

            ((ISupportServerChange)ssc).EventRefresh(dsChanged);
        }

        private void R_DSChanged(object sender)
        {
            if (!(sender is ISourceSelectConnect ssc))
            {
                throw new InvalidOperationException(
                    "BeamPeekRunManager invalid source for DataSourceChanged");
            }

            // A change during a run aborts it first, clearing the caustic data; the assignment
            // below then leaves Ready or DataSourceUnavailable depending on whether a source is
            // present.
            if (Status == RunStatus.Busy)
            {
                AbortRun();
            }

            Status = ssc.DataSourceInfo != null
                    ? RunStatus.Ready
                    : RunStatus.DataSourceUnavailable;
        }

        /// <inheritdoc />
        public RunStatus Status
        {
            get => _status;

            private set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                // CheckState runs before the status callbacks, so FinishAvailable already matches
                // the new status and its own notification goes out first.
                CheckState();
                _callbacks.CallAll(cb => cb.RunStatusChanged(this));
            }
        }

        /// <inheritdoc />
        public double? AcceptedZLocation { get; private set; }

        /// <inheritdoc />
        public RunSequenceState SequenceState
        {
            get => _runSequenceState;

            private set
            {
                if (_runSequenceState == value)
                {
                    return;
                }

                _runSequenceState = value;
                _callbacks.CallAll(cb => cb.RunSequenceStateChanged(this));
            }
        }

        /// <inheritdoc />
        public bool FinishAvailable
        {
            get => _finishAvailable;

            private set
            {
                if (_finishAvailable == value)
                {
                    return;
                }

                _finishAvailable = value;
                _callbacks.CallAll(cb => cb.RunFinishAvailableChanged(this));
            }
        }

        /// <summary>
        /// Start the beam peek process
        /// </summary>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns></returns>
        public async Task StartRun(CancellationToken cancellationToken)
        {
            // A run starts only from Ready or Finished with no sequence step active; otherwise the
            // call returns without doing anything.
            if ((Status != RunStatus.Ready && Status != RunStatus.Finished) ||
                SequenceState != RunSequenceState.None)
            {
                return;
            }

            await Task.Run(async () =>
            {
                // Data left from an earlier run is cleared before Status becomes Busy.
                if (_causticDataManager.ZLocations.Count > 0)
                {
                    Reset();
                }

                lock (_runStatusLock)
                {
                    Status = RunStatus.Busy;
                }

                // Each pass gathers one Z location and then one frame. The loop stops when Status
                // leaves Busy through FinishRun, AbortRun or a data-source change, or when
                // cancellation is requested.
                while (Status == RunStatus.Busy && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await DoManualStep(cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // Any exception from a step ends the run through FinishRun, which aborts
                        // instead when there is too little data.
                        FinishRun();
                        return;
                    }
                }

                // Cancellation ends the run the same way. If Status already left Busy, FinishRun
                // falls through to AbortRun, which changes nothing because the status is no longer
                // Busy.
                if (cancellationToken.IsCancellationRequested)
                {
                    FinishRun();
                }

                return;
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task DoManualStep(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            await GetManualZLocation(cancellationToken).ConfigureAwait(false);
            // Capture is skipped when the Z-location wait ended because the run stopped or was
            // cancelled.
            if (Status == RunStatus.Busy && !cancellationToken.IsCancellationRequested)
            {
                await CaptureFrame(cancellationToken).ConfigureAwait(false);
            }
        }

        private Task GetManualZLocation(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // Reset clears any leftover signal, so only an AcceptPosition made once the
                // ZLocation state is set below ends this wait.
                _zLocationAccepted.Reset();

                SequenceState = RunSequenceState.ZLocation;
                // Waits in 500 ms slices so cancellation or a Status change is noticed within
                // about half a second.
                while (!_zLocationAccepted.WaitOne(500))
                {
                    if (cancellationToken.IsCancellationRequested || Status != RunStatus.Busy)
                    {
                        break;
                    }
                }

                return;
            }, cancellationToken);
        }

        private Task CaptureFrame(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // Continuous capture starts before ReachingPosition is announced, and
                // AcceptCurrentFrame ignores calls until that capture has stopped.
                _capture.StartContinousCapture(true);

                SequenceState = RunSequenceState.ReachingPosition;
                _frameCaptured.Reset();
                while (!_frameCaptured.WaitOne(500))
                {
                    if (cancellationToken.IsCancellationRequested || Status != RunStatus.Busy)
                    {
                        break;
                    }
                }

                return;
            }, cancellationToken);
        }

        /// <inheritdoc />
        public bool AcceptPosition(double zLocation)
        {
            // Rejects a location already in the caustic data, as matched by ZLocationHelper, and
            // any call made outside the ZLocation step.
            if (CausticDataHasZLocation(zLocation) || SequenceState != RunSequenceState.ZLocation)
            {
                return false;
            }

            // The location is stored before the event is set, so it is already in place when the
            // run moves on to capture and AcceptCurrentFrame reads it.
            AcceptedZLocation = zLocation;
            _zLocationAccepted.Set();
            return true;
        }

        /// <summary>
        /// Accept the current frame's aperture settings and calculations and clear to make room for new frames
        /// </summary>
        public void AcceptCurrentFrame()
        {
            // Frames are accepted only in the ReachingPosition step and only after continuous
            // capture has stopped.
            if (SequenceState != RunSequenceState.ReachingPosition ||
                    _capture.Status == FrameCaptureStatus.ContinuousCapture)
            {
                return;
            }

            if (AcceptedZLocation != null)
            {
                // The capture wait is released only if the data manager now holds the location;
                // otherwise AcceptedZLocation is kept and the wait goes on.
                _causticDataManager.AddCausticData(AcceptedZLocation.Value);
                if (CausticDataHasZLocation(AcceptedZLocation.Value))
                {
                    AcceptedZLocation = null;
                    _frameCaptured.Set();
                }
            }

            // Checked again because the new location may raise the count to five. Example: with
            // four locations stored and the fit available, a fifth makes FinishAvailable true.
            CheckState();
        }

        private void CheckState()
        {
            // Example: Busy with the fit available gives true at 5 locations and false at 4.
            // Reading IsAvailable here can itself notify curve fit callbacks.
            FinishAvailable = _status == RunStatus.Busy && _curveFitNotifier.IsAvailable
                    && !(_causticDataManager.ZLocations.Count < COUNT_DOWN_TO_CALCULATION);
        }

        /// <inheritdoc />
        public void AbortRun()
        {
            // Capture is stopped before the status check, so it stops even when no run is Busy.
            if (_capture.Status == FrameCaptureStatus.ContinuousCapture)
            {
                _capture.Stop();
            }

            lock (_runStatusLock)
            {
                if (_status != RunStatus.Busy)
                {
                    return;
                }

                // Aborted is set under the lock, so a concurrent AbortRun finds a non-Busy status
                // and returns; callbacks see Aborted before Ready.
                Status = RunStatus.Aborted;
            }

            Reset();

            lock (_runStatusLock)
            {
                Status = RunStatus.Ready;
                SequenceState = RunSequenceState.None;
            }
        }

        /// <inheritdoc />
        public void FinishRun()
        {
            AcceptedZLocation = null;

            // FinishAvailable is recomputed before deciding. No fit or fewer than five locations
            // turns the finish into an abort, which clears the data and returns to Ready.
            CheckState();
            if (!_finishAvailable || _causticDataManager.ZLocations.Count < COUNT_DOWN_TO_CALCULATION)
            {
                AbortRun();
                return;
            }

            lock (_runStatusLock)
            {
                // Finished ends the StartRun loop, sets FinishAvailable false through CheckState,
                // and still allows a later StartRun.
                Status = RunStatus.Finished;
                SequenceState = RunSequenceState.None;
            }
        }

        private void Reset()
        {
            AcceptedZLocation = null;
            _causticDataManager.ClearCausticData();
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        private bool CausticDataHasZLocation(double zLocation)
        {
            return ZLocationHelper.ContainsZLocation(_causticDataManager.ZLocations, zLocation, 3);
        }

        /// <inheritdoc />
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IRunManagerChange);
        }

        /// <inheritdoc />
        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is IRunManagerChange cb))
            {
                return;
            }

            // A refresh sends the status and sequence state but not FinishAvailable.
            cb.RunStatusChanged(this);
            cb.RunSequenceStateChanged(this);
        }

        /// <inheritdoc />
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IRunManagerChange);
        }
    }
}
