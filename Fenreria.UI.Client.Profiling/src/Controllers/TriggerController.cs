using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Class that controls the triggering of the camera(s).
    /// </summary>
    public class TriggerController : DisposableBase, ITriggerController
    {
        #region Fields

        readonly ITrigger _trigger;
        readonly IVideoTrigger _videoTrigger;

        #endregion

        #region Constructor

        /// <summary>
        /// Both dependencies must also implement ISupportServerChange; the constructor throws
        /// ArgumentException otherwise, because every change stream below is fed only through
        /// server callbacks.
        /// </summary>
        public TriggerController(ITrigger trigger, IVideoTrigger videoTrigger)
        {
            _trigger = trigger ?? throw new ArgumentNullException(nameof(trigger));
            _videoTrigger = videoTrigger ?? throw new ArgumentNullException(nameof(videoTrigger));

            ISupportServerChange triggerServer = trigger as ISupportServerChange;
            if (triggerServer == null)
            {
                // This should never fail as any trigger should be a server, but to be on the safe side check.
                throw new ArgumentException("The trigger does not support change notification.", nameof(trigger));
            }

            ISupportServerChange videoTriggerServer = videoTrigger as ISupportServerChange;
            if (videoTriggerServer == null)
            {
                throw new ArgumentException("The video trigger does not support change notification.", nameof(videoTrigger));
            }

            TriggerRouter triggerRouter = new TriggerRouter(GetType().Name);
            // In and out flags are deduplicated separately, then merged; each event re-reads both
            // flags, so switching from In to Out may emit the resulting mode twice (e.g. Off then
            // Out).
            var triggerModeChange1 = RouterExtensions.ObserveTriggerInChange(triggerRouter).DistinctUntilChanged();
            var triggerModeChange2 = RouterExtensions.ObserveTriggerOutChange(triggerRouter).DistinctUntilChanged();
            TriggerModeChange = triggerModeChange1.Merge(triggerModeChange2).Select(_ => GetTriggerMode());
            TriggerInDelayChange = RouterExtensions.ObserveTriggerInDelayChange(triggerRouter);
            TriggerInDelayRangeChange = RouterExtensions.ObserveTriggerInDelayRangeChange(triggerRouter);
            // StartWith seeds the stream with the current polarity so subscribers get a value
            // immediately; the Select then re-reads the live property, so the emitted value is
            // always the device state, not the event payload.
            TriggerInPolarityChange = RouterExtensions.ObserveTriggerInPolarityChange(triggerRouter).StartWith(_trigger.TriggerInPolarity)
                .Select(_ => _trigger.TriggerInPolarity);
            TriggerOutDelayChange = RouterExtensions.ObserveTriggerOutDelayChange(triggerRouter);

            // The router must be registered before EventRefresh, otherwise the refresh that pushes
            // the current state would have no listener and the change streams would start empty.
            triggerServer.AddCallback(triggerRouter);
            triggerServer.EventRefresh(triggerRouter);

            // Unregisters the callback when the controller is disposed so the trigger server stops
            // calling into a dead router.
            Disposable.Create(() => triggerServer.RemoveCallbackSafe(triggerRouter)).DisposeWith(this);

            var videoTriggerRouter = new VideoTriggerRouter(GetType().Name);
            // Raw level strings are deduplicated before being wrapped, so repeated notifications
            // of the same level emit nothing.
            VideoTriggerLevelChange = videoTriggerRouter.ObserveVideoTriggerLevelChange().
                DistinctUntilChanged()
                .Select(l => new VideoTriggerLevel(l));

            videoTriggerServer.AddCallback(videoTriggerRouter);
            videoTriggerServer.EventRefresh(videoTriggerRouter);

            Disposable.Create(() => videoTriggerServer.RemoveCallbackSafe(videoTriggerRouter)).DisposeWith(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the trigger out is supported or not.
        /// </summary>
        public bool IsTriggerOutSupported => _trigger.SupportsTriggerOut;

        /// <summary>
        /// Returns the trigger inDelay range.
        /// </summary>
        public RangeWithUnits<double> TriggerInDelayRange
        {
            get
            {
                double min;
                double max;
                string unit;

                _trigger.GetTriggerInDelayRange(out min, out max, out unit);

                return new RangeWithUnits<double>(min, max, unit);
            }
        }

        public IObservable<RangeWithUnits<double>> TriggerInDelayRangeChange { get; }

        /// <summary>
        /// Returns the trigger outDelay range.
        /// </summary>
        public RangeWithUnits<double> TriggerOutDelayRange
        {
            get
            {
                // Devices without trigger out report an empty 0..0 range with no unit instead of
                // being queried.
                if (IsTriggerOutSupported == false)
                {
                    return new RangeWithUnits<double>(0, 0, string.Empty);
                }

                // Any exception from the device query is swallowed and turned into the same empty
                // 0..0 range, so callers never see a failure here.
                try
                {
                    double min;
                    double max;
                    string unit;

                    _trigger.GetTriggerOutDelayRange(out min, out max, out unit);

                    return new RangeWithUnits<double>(min, max, unit);
                }
                catch
                {
                    return new RangeWithUnits<double>(0, 0, string.Empty);
                }
            }
        }

        /// <summary>
        /// Returns the trigger mode.
        /// </summary>
        public TriggerMode TriggerMode => GetTriggerMode();

        public IObservable<TriggerMode> TriggerModeChange { get; }

        /// <summary>
        /// Returns the triggerIn polarity.
        /// </summary>
        public TriggerPolarity TriggerInPolarity => _trigger.TriggerInPolarity;

        public IObservable<TriggerPolarity> TriggerInPolarityChange { get; }

        /// <summary>
        /// Returns the supported video trigger levels.
        /// </summary>
        public IReadOnlyList<VideoTriggerLevel> VideoTriggerLevels => _videoTrigger.GetSupportedVideoTriggerLevels().Select(l => new VideoTriggerLevel(l)).ToList();

        /// <summary>
        /// Returns the video trigger level.
        /// </summary>
        public VideoTriggerLevel VideoTriggerLevel
        {
            get
            {
                // For some reasons there are times when only the Videotrigger property Get is called and not the Set.
                // Since the VideoTriggerLevel string is only intialized in the Video trigger Set function tehre are times when it is null.
                // In those cases we return Beam's most likely default value.
                if (string.IsNullOrEmpty(_videoTrigger.VideoTriggerLevel)) return VideoTriggerLevel.Off;

                return new VideoTriggerLevel(_videoTrigger.VideoTriggerLevel);
            }
        }

        /// <summary>
        /// Notifies when the video trigger value changes.
        /// </summary>
        public IObservable<VideoTriggerLevel> VideoTriggerLevelChange { get; }

        /// <summary>
        /// Returns the trigger inDelay value.
        /// </summary>
        public double TriggerInDelay => _trigger.TriggerInDelay;

        public IObservable<double> TriggerInDelayChange { get; }

        /// <summary>
        /// Returns the triggerOut delay value.
        /// </summary>
        public double TriggerOutDelay => IsTriggerOutSupported == false ? 0 : _trigger.TriggerOutDelay;

        public IObservable<double> TriggerOutDelayChange { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Enables the trigger input.
        /// </summary>
        /// <param name="polarity">The triggerIn polarity.</param>
        /// <param name="delay">The triggerIn delay.</param>
        public void EnableTriggerIn(TriggerPolarity polarity, double delay)
        {
            // Out is turned off before In is turned on, so the device never has both enabled at
            // once; GetTriggerMode would report In even if both were set.
            if (_trigger.TriggerOut)
            {
                _trigger.TriggerOut = false;
            }
            if (TriggerMode != TriggerMode.In)
            {
                _trigger.TriggerIn = true;
            }
            if (TriggerInPolarity != polarity)
            {
                _trigger.TriggerInPolarity = polarity;
            }
            // Delays are compared with a 0.0001 tolerance so a value that differs only by rounding
            // (e.g. 1.00001 vs 1.0) does not cause a redundant device write.
            if (Math.Abs(TriggerInDelay - delay) > 0.0001)
            {
                _trigger.TriggerInDelay = delay;
            }
        }

        /// <summary>
        /// Enables the trigger output.
        /// </summary>
        /// <param name="delay">The triggerOut delay.</param>
        public void EnableTriggerOut(double delay)
        {
            // Mirror of EnableTriggerIn: In is cleared first so only Out remains active.
            if (_trigger.TriggerIn)
            {
                _trigger.TriggerIn = false;
            }
            if (TriggerMode != TriggerMode.Out)
            {
                _trigger.TriggerOut = true;
            }
            if (Math.Abs(TriggerOutDelay - delay) > 0.0001)
            {
                _trigger.TriggerOutDelay = delay;
            }
        }

        /// <summary>
        /// Disables the trigger.
        /// </summary>
        public void DisableTrigger()
        {
            // Each flag is written only when set, avoiding device writes and change events for
            // flags already off.
            if (_trigger.TriggerOut)
            {
                _trigger.TriggerOut = false;
            }
            if (_trigger.TriggerIn)
            {
                _trigger.TriggerIn = false;
            }
        }

        /// <summary>
        /// Enable a new video trigger level
        /// </summary>
        /// <param name="level"></param>
        public void EnableVideoTrigger(VideoTriggerLevel level)
        {
            _videoTrigger.VideoTriggerLevel = level.Value;
        }

        public void DisableVideoTrigger()
        {
            EnableVideoTrigger(VideoTriggerLevel.Off);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// In takes precedence over Out if both flags are somehow set; neither set means Off.
        /// </summary>
        TriggerMode GetTriggerMode()
        {
            if (_trigger.TriggerIn)
            {
                return TriggerMode.In;
            }
            if (_trigger.TriggerOut)
            {
                return TriggerMode.Out;
            }
            return TriggerMode.Off;
        }

        #endregion
    }
}
