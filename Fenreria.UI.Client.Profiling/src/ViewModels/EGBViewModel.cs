/*
 * Mirrors the exposure, gain and black-level values of an IEGBController into bindable properties
 * and writes user edits back to it. For each value, a Configure method registers a clamp to its
 * minimum and maximum, fills the bounds, step sizes and input mask from the controller's range,
 * and copies every controller change into the property. It then sends debounced property changes
 * back to the controller when they differ from the controller's value by at least a threshold. The
 * three enabled flags follow the data source's online state, which the constructor re-announces on
 * each change.
 */
using System;
using System.Reactive.Linq;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Interfaces;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace Fenreria.UI.Client.ViewModels
{
    // ReSharper disable once ClassTooLong
    public class EGBViewModel : ViewModelBase
    {
        private readonly Controllers.IEGBController _controller;
        private readonly Controllers.IDataSourceController _dataSourceController;
        private int _blackLevel;
        private int _blackLevelIncrement;
        private int _blackLevelLargeIncrement;
        private string _blackLevelMask;
        private int _blackLevelMaximum;
        private int _blackLevelMinimum;
        private double _exposure;
        private string _exposureMask;
        private double _exposureMaximum;
        private double _exposureMinimum;
        private double _gain;
        private double _gainIncrement;
        private double _gainLargeIncrement;
        private string _gainMask;
        private double _gainMaximum;
        private double _gainMinimum;
        private bool _hideBlackLevel;
        private bool _hideExposure;
        private bool _hideGain;
        private double _exposureIncrement;
        private double _exposureLargeIncrement;

        public EGBViewModel(Controllers.IEGBController controller,
            Controllers.IDataSourceController dataSourceController)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));

            // The enabled flags are computed from CurrentDataSourceOnline and raise no change of
            // their own, so each online change is announced here for all three. StartWith also
            // sends one announcement at once with the current state.
            dataSourceController.CurrentDataSourceOnlineChange.StartWith(_dataSourceController.CurrentDataSourceOnline).Subscribe(online =>
             {
                 NotifyOfPropertyChange(nameof(IsExposureEnabled));
                 NotifyOfPropertyChange(nameof(IsGainEnabled));
                 NotifyOfPropertyChange(nameof(IsBlackLevelEnabled));
             }).DisposeWith(this);

            ConfigureExposure();
            ConfigureGain();
            ConfigureBlackLevel();
        }

        public bool HideBlackLevel
        {
            get => _hideBlackLevel;
            set => UpdateProperty(ref _hideBlackLevel, value);
        }

        public bool HideGain
        {
            get => _hideGain;
            set => UpdateProperty(ref _hideGain, value);
        }

        public bool HideExposure
        {
            get => _hideExposure;
            set => UpdateProperty(ref _hideExposure, value);
        }

        public int BlackLevel
        {
            get => _blackLevel;
            set => UpdateProperty(ref _blackLevel, value);
        }

        public int BlackLevelMinimum
        {
            get => _blackLevelMinimum;
            private set => UpdateProperty(ref _blackLevelMinimum, value);
        }

        public int BlackLevelMaximum
        {
            get => _blackLevelMaximum;
            private set => UpdateProperty(ref _blackLevelMaximum, value);
        }

        public int BlackLevelIncrement
        {
            get => _blackLevelIncrement;
            private set => UpdateProperty(ref _blackLevelIncrement, value);
        }

        public int BlackLevelLargeIncrement
        {
            get => _blackLevelLargeIncrement;
            private set => UpdateProperty(ref _blackLevelLargeIncrement, value);
        }

        public double Exposure
        {
            get => _exposure;
            set => UpdateProperty(ref _exposure, value);
        }

        public double ExposureMaximum
        {
            get => _exposureMaximum;
            private set => UpdateProperty(ref _exposureMaximum, value);
        }

        public double ExposureIncrement
        {
            get => _exposureIncrement;
            set => UpdateProperty(ref _exposureIncrement, value);
        }

        public double ExposureLargeIncrement
        {
            get => _exposureLargeIncrement;
            set => UpdateProperty(ref _exposureLargeIncrement, value);
        }

        public double ExposureMinimum
        {
            get => _exposureMinimum;
            private set => UpdateProperty(ref _exposureMinimum, value);
        }

        public double Gain
        {
            get => _gain;
            set => UpdateProperty(ref _gain, value);
        }

        public double GainMaximum
        {
            get => _gainMaximum;
            set => UpdateProperty(ref _gainMaximum, value);
        }

        public double GainMinimum
        {
            get => _gainMinimum;
            set => UpdateProperty(ref _gainMinimum, value);
        }

        /// <summary>
        /// Exposure, gain and black level share one enable rule: they can be edited only while the
        /// current data source is online.
        /// </summary>
        public bool IsExposureEnabled => _dataSourceController.CurrentDataSourceOnline;

        public bool IsGainEnabled => _dataSourceController.CurrentDataSourceOnline;

        public double GainLargeIncrement
        {
            get => _gainLargeIncrement;
            private set => UpdateProperty(ref _gainLargeIncrement, value);
        }

        public double GainIncrement
        {
            get => _gainIncrement;
            private set => UpdateProperty(ref _gainIncrement, value);
        }

        public bool IsBlackLevelEnabled => _dataSourceController.CurrentDataSourceOnline;

        public string BlackLevelMask
        {
            get => _blackLevelMask;
            set => UpdateProperty(ref _blackLevelMask, value);
        }

        public string GainMask
        {
            get => _gainMask;
            set => UpdateProperty(ref _gainMask, value);
        }

        public string ExposureMask
        {
            get => _exposureMask;
            set => UpdateProperty(ref _exposureMask, value);
        }

        private void ConfigureBlackLevel()
        {
            // The coercion clamps a black level into BlackLevelMinimum..BlackLevelMaximum and
            // reads the bounds when it runs. With a range of 0..255, 300 becomes 255 and -4
            // becomes 0.
            this.CoerceProperty(x => x.BlackLevel, v =>
            {
                if (v > BlackLevelMaximum)
                {
                    return BlackLevelMaximum;
                }
                if (v < BlackLevelMinimum)
                {
                    return BlackLevelMinimum;
                }
                return v;
            });
            // The black-level range is read only once, here. Exposure, by contrast, follows its
            // range through ExposureRangeChange.
            Range<int> blackLevelRange = _controller.BlackLevelRange;
            
            BlackLevelMaximum = blackLevelRange.Max;
            // A negative minimum is raised to 0, so a range of -64..1023 gives 0..1023. The large
            // step is ten small steps, so an increment of 4 gives 40.
            BlackLevelMinimum = Math.Max(0, blackLevelRange.Min);
            BlackLevelIncrement = blackLevelRange.Increment;
            BlackLevelLargeIncrement = BlackLevelIncrement * 10;      
            
            // The bounds are set above, before the controller's value is copied in. The clamp
            // therefore reads the controller's range rather than the zero defaults of the bound
            // fields.
            var blackLevelChanged = _controller.BlackLevelChange.StartWith(_controller.BlackLevel);
            blackLevelChanged.Subscribe(_ =>
            {
                BlackLevel = _controller.BlackLevel;
            }).DisposeWith(this);
            
            BlackLevelMask = BlackLevelMaximum.GetMask(0) + ";";

            // Values copied from the controller equal _controller.BlackLevel, so the difference
            // filter drops them and nothing is echoed back. For integers, the threshold of 1 lets
            // every real edit through. The write to the controller goes through
            // ObserveOnTaskScheduler.
            _ = this.WhenAnyValue(x => x.BlackLevel)
                .DebounceUserInput()            
                .Where(g => Math.Abs(g - _controller.BlackLevel) >= 1)
                .ObserveOnTaskScheduler()
                .Subscribe(ex => { _controller.BlackLevel = ex; })
                .DisposeWith(this);
        }

        private void ConfigureExposure()
        {
            this.CoerceProperty(x => x.Exposure, v =>
            {
                if (v > ExposureMaximum)
                {
                    return ExposureMaximum;
                }
                if (v < ExposureMinimum)
                {
                    return ExposureMinimum;
                }
                return v;
            });

            // StartWith applies the current range immediately. Later range changes keep updating
            // the bounds, steps and mask.
            IObservable<RangeWithUnits<double>> exposureRangeChanged = _controller.ExposureRangeChange.StartWith(_controller.ExposureRange);
            
            exposureRangeChanged.Subscribe((RangeWithUnits<double> range) =>
            {
                // A negative minimum is raised to 0. With Min -1, Max 500 and Increment 0.5, this
                // gives bounds 0..500, a step of 0.5 and a large step of 5.
                ExposureMinimum = Math.Max(0d, range.Min);
                ExposureMaximum = range.Max;
                // The mask is built from the maximum, the range's units and a trailing ';', so it
                // changes whenever the range changes.
                ExposureMask = $"{ExposureMaximum.GetMask(2)} {range.Units};";
                ExposureIncrement = range.Increment;
                ExposureLargeIncrement = range.Increment * 10;
            }).DisposeWith(this);

            // This subscription is registered after the range subscription, so the clamp's bounds
            // are already set when the first exposure value is copied in.
            var exposureChanged = _controller.ExposureChange.StartWith(_controller.Exposure);
            exposureChanged.Subscribe(_ =>
            {
                Exposure = _controller.Exposure;
            }).DisposeWith(this);

            // Differences under 0.01 are not sent. With the controller at 10.000, an edit to
            // 10.004 is dropped, while 10.02 is written. The same filter drops the echo of a value
            // just copied from the controller.
            _ = this.WhenAnyValue(x => x.Exposure)
                .DebounceUserInput()
                .Where(e => Math.Abs(e - _controller.Exposure) >= 0.01)
                .ObserveOnTaskScheduler()
                .Subscribe(ex => { _controller.Exposure = ex; })
                .DisposeWith(this);
        }

        private void ConfigureGain()
        {
            this.CoerceProperty(x => x.Gain, v =>
            {
                if (v > GainMaximum)
                {
                    return GainMaximum;
                }
                if (v < GainMinimum)
                {
                    return GainMinimum;
                }
                return v;
            });

            // The gain bounds, steps and units come from GainRange, read at construction only. A
            // negative minimum is raised to 0, and the large step is ten increments.
            GainMaximum = _controller.GainRange.Max;
            GainMinimum = Math.Max(0, _controller.GainRange.Min);
            GainIncrement = _controller.GainRange.Increment;
            GainLargeIncrement = GainIncrement * 10;            

            var gainChanged = _controller.GainChange.StartWith(_controller.Gain);
            gainChanged.Subscribe(_ =>
            {
                Gain = _controller.Gain;
            }).DisposeWith(this);

            // The gain mask has the same shape as the exposure mask: the maximum's mask, the
            // units, then ';'.
            GainMask = $"{GainMaximum.GetMask(2)} {_controller.GainRange.Units};";

            // This uses the same echo guard and 0.01 threshold as exposure: values that came from
            // the controller match _controller.Gain and are filtered out.
            _ = this.WhenAnyValue(x => x.Gain)
                .DebounceUserInput()
                .Where(g => Math.Abs(g - _controller.Gain) >= 0.01)   
                .ObserveOnTaskScheduler()
                .Subscribe(ex => { _controller.Gain = ex; })
                .DisposeWith(this);
        }
    }
}
