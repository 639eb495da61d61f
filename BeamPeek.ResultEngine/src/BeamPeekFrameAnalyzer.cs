/*
 * Judges the current frame as a set of FrameStatus flags built from the peak power result, the
 * beam width result and the auto-aperture geometry. It tells IFrameAnalyzerChange callbacks when
 * the combined status changes. The constructor resolves every dependency from the result engine
 * and the data-source trunk, and throws if any is missing. Start registers the analyzer with the
 * frame computer manager and Stop removes it. ReceiveFrame only records whether the frame's AutoX
 * processing is Done; ComputeFrame combines that flag with the current result values into the new
 * status.
 */
using System;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.ResultEngine
{
    public class BeamPeekFrameAnalyzer : IBeamPeekFrameAnalyzer
    {
        /// <summary>
        /// Set by ReceiveFrame from the latest frame; ComputeFrame uses it to choose between OK and
        /// NoAutoX.
        /// </summary>
        private bool _autoXDone;
        private FrameStatus _status;
        private readonly IResult _peak;
        private readonly ServerChangeCollection<IFrameAnalyzerChange> _callbacks =
                new ServerChangeCollection<IFrameAnalyzerChange>();
        private readonly IResult _beamWidth;
        private readonly IAutoAperture _autoAperture;
        private readonly IManageFrameComputers _frameComputerManager;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Create a new instance of the <see cref="BeamPeekFrameAnalyzer"/> class.
        /// </summary>
        /// <param name="resultEngine">The result engine.</param>
        public BeamPeekFrameAnalyzer(ISupportGetInterfaceX resultEngine)
        {
            if (resultEngine == null)
            {
                throw new ArgumentNullException(nameof(resultEngine));
            }

            _peak = resultEngine.GetInterfaceX(
                $"{ResultEngineInterfaces.BuiltIn}.powerEnergyPeak") as IResult
                    ?? throw new InvalidOperationException(
                        "Frame analyzer could not find the peak result");
            _beamWidth = resultEngine.GetInterfaceX(
                $"{ResultEngineInterfaces.BuiltIn}.BeamWidth") as IResult
                    ?? throw new InvalidOperationException(
                        "Frame analyzer could not find the beam width result");

            // The direct casts below require both results to implement ISupportServerChange;
            // otherwise construction fails with an InvalidCastException.
            var chRouter = new ResultChangeRouter();

            ((ISupportServerChange)_peak).AddCallback(chRouter);
            ((ISupportServerChange)_beamWidth).AddCallback(chRouter);

            _autoAperture = resultEngine.GetInterfaceX("AUTO_APERTURE") as IAutoAperture
                ?? throw new InvalidOperationException(
                    "BeamPeekFrameAnalyzer could not find the IAutoAperture");

            if (!(resultEngine.GetInterfaceX("DATASOURCE_TRUNK") is ISupportGetInterfaceX dataSourceTrunk))
            {
                throw new InvalidOperationException(
                    "FrameAnalyzer was unable to get the Data SourceTrunk");
            }

            _frameComputerManager = dataSourceTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputers;

            if (_frameComputerManager == null)
            {
                throw new InvalidOperationException(
                    "FrameAnalyzer is unable to get the Frame Computer Manager from the data source trunk");
            }

            // These start values match what ComputeFrame reports when the peak has no value.
            Status = FrameStatus.Initializing;
            PercentSaturation = -1;
        }

        /// <inheritdoc />
        public FrameStatus Status
        {
            get => _status;

            private set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                // Callbacks run only when the new flags differ from the stored ones, so repeated
                // identical frames raise no notifications.
                _callbacks.CallAll(cb => cb.FrameStatusChanged(this));
            }
        }

        /// <inheritdoc />
        public double PercentSaturation { get; private set; }

        /// <inheritdoc />
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.Immediate;

        /// <inheritdoc />
        public bool AnalyzingFrames { get; set; }

        /// <summary>
        /// Compute a frame
        /// </summary>
        public void ComputeFrame()
        {
            // Starting from Initializing and -1 means a frame without a peak value reports that
            // state instead of keeping the previous result.
            var status = FrameStatus.Initializing;
            PercentSaturation = -1;

            if (_peak.Value.HasValue)
            {
                // NoAutoX replaces OK as the base flag while the last received frame's AutoX
                // status is not Done; the other flags are ORed onto whichever base was chosen.
                status = _autoXDone ? FrameStatus.OK : FrameStatus.NoAutoX;
                // Saturation is the peak relative to int.MaxValue.
                PercentSaturation = _peak.Value.Value / int.MaxValue;

                // Example: a ratio of 0.97 adds Saturated and 0.3 adds Underfilled, while exactly
                // 0.5 or 0.95 adds neither.
                if (PercentSaturation > 0.95)
                {
                    status |= FrameStatus.Saturated;
                }
                else if (PercentSaturation < 0.5)
                {
                    status |= FrameStatus.Underfilled;
                }

                // CheckPostion returns exactly one flag, which is ORed in alongside the saturation
                // flag.
                status |= CheckPostion();
            }

            Status = status;
        }

        private FrameStatus CheckPostion()
        {
            // Sizes are compared as fractions of the frame, so a width or height of 1 or more
            // cannot fit and the edge checks are skipped.
            if (_autoAperture.WidthPercent >= 1 || _autoAperture.HeightPercent >= 1)
            {
                return FrameStatus.ApertureTooBig;
            }

            // Half sizes give the aperture's reach either side of its center. Example: width 0.4
            // centered at 0.75 reaches 0.95 and is inside, but centered at 0.85 it reaches 1.05
            // and is outside.
            var xwidthPerent = _autoAperture.WidthPercent / 2;
            var yheightPercent = _autoAperture.HeightPercent / 2;
            var centerX = _autoAperture.CenterXPercent;
            var centerY = _autoAperture.CenterYPercent;

            // check raw edge if edge boundaries is not exist, FUNFG01[193]
            if (xwidthPerent + centerX >= 1 ||
                    centerX - xwidthPerent <= 0 ||
                    yheightPercent + centerY >= 1 ||
                    centerY - yheightPercent <= 0)
            {
                return FrameStatus.ApertureOutsideFrame;
            }

            // Beam width must be present, not NaN and at least 10 for OK. A missing value, NaN or
            // anything smaller yields Noisy.
            if (_beamWidth.Value.HasValue && !_beamWidth.Value.Equals(double.NaN)
                && !(_beamWidth.Value < 10))
            {
                return FrameStatus.OK;
            }

            return FrameStatus.Noisy;
        }

        /// <summary>
        /// Start generating frames for analysis
        /// </summary>
        public void Start()
        {
            AnalyzingFrames = true;
            // The same instance is added here and removed in Stop, so these two calls should be
            // paired.
            _frameComputerManager.AddFrameComputer(this);
        }

        /// <summary>
        /// Stop generating frames
        /// </summary>
        public void Stop()
        {
            AnalyzingFrames = false;
            _frameComputerManager.RemoveFrameComputer(this);
        }

        /// <summary>
        /// Receive a frame from the data source
        /// </summary>
        /// <param name="frame">The frame provided by the data source</param>
        public void ReceiveFrame(IFrame frame)
        {
            // Only the AutoX state is taken from the frame, and the next ComputeFrame reads it.
            _autoXDone = frame.AutoX == ProcessingStatus.Done;
        }

        /// <inheritdoc />
        public bool AddCallback(IServerChange callback)
        {
            // The cast turns a callback of any other type into null before it reaches the
            // collection.
            return _callbacks.AddCallback(callback as IFrameAnalyzerChange);
        }

        /// <inheritdoc />
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IFrameAnalyzerChange);
        }

        /// <inheritdoc />
        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is IFrameAnalyzerChange cb))
            {
                return;
            }

            // Sends the current status to this one callback whether or not it has changed.
            cb.FrameStatusChanged(this);
        }
    }
}
