/*
 * Keeps the trigger settings of an ITriggerController and a set of bindable properties in step, in
 * both directions. Each Configure method subscribes to one of the controller's change streams,
 * seeded with StartWith so the current value arrives first. It maps each value onto the matching
 * option or number. It also watches the matching view-model property and, when the value differs
 * from the controller's, calls SetTrigger on the task scheduler. SetTrigger reads the mode,
 * polarity and delays together and issues a single controller call. Subscriptions are tied to the
 * view model's lifetime through DisposeWith.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
    public class TriggerViewModel : ViewModelBase
    {
        #region Fields

        private bool      _hideOutTrigger;
        private bool      _hideTriggerInDelay;
        private bool      _hideTriggerInPolarity;
        private bool      _hideTriggerOutDelay;
        private double    _triggerInDelay;
        private string    _triggerInDelayMask;
        private OptionDescriptor<TriggerPolarity> _selectedPolarityOption;
        private OptionDescriptor<TriggerMode> _selectedTriggerOption;
        private OptionDescriptor<VideoTriggerLevel> _selectedVideoTriggerLevelOption;
        private double    _triggerOutDelay;
        private string    _triggerOutDelayMask;
        /// <summary>
        /// Serializes SetTrigger, whose callers run on the task scheduler and can overlap when
        /// several properties change close together.
        /// </summary>
        private readonly object _gate = new object();

        #endregion Fields

        #region  Constructors

        public TriggerViewModel(ITriggerController triggerController)
        {
            // Each Configure method reads and subscribes to the controller, so a null controller
            // is rejected before any of them run.
            if (triggerController == null)
            {
                throw new ArgumentNullException(nameof(triggerController));
            }

            // ConfigureTriggerOptions runs first, so SelectedTriggerOption is already filled when
            // later handlers reach SetTrigger; with a null selection SetTrigger would treat the
            // mode as Off.
            ConfigureTriggerOptions(triggerController);
            ConfigureInTrigger(triggerController);
            ConfigureOutTrigger(triggerController);
            ConfigureVideoTriggerOptions(triggerController);
        }

        #endregion  Constructors

        #region Public Properties
        /// <summary>
        /// Exposes the same List instance that the HideOutTrigger handler adds to and removes from,
        /// so its contents can change after construction.
        /// </summary>
        public IReadOnlyList<OptionDescriptor<TriggerMode>> TriggerOptions { get; private set; }

        public OptionDescriptor<TriggerMode> SelectedTriggerOption
        {
            get { return _selectedTriggerOption; }
            set { UpdateProperty(ref _selectedTriggerOption, value); }
        }

        public IReadOnlyList<OptionDescriptor<TriggerPolarity>> PolarityOptions { get; private set; }

        public OptionDescriptor<TriggerPolarity> SelectedPolarityOption
        {
            get { return _selectedPolarityOption; }
            set { UpdateProperty(ref _selectedPolarityOption, value); }
        }

        /// <summary>
        /// Removes or restores the Out entry in TriggerOptions, but only when the controller
        /// supports trigger out.
        /// </summary>
        public bool HideOutTrigger
        {
            get { return _hideOutTrigger; }
            set { UpdateProperty(ref _hideOutTrigger, value); }
        }

        public bool HideTriggerInDelay
        {
            get { return _hideTriggerInDelay; }
            set { UpdateProperty(ref _hideTriggerInDelay, value); }
        }

        public double TriggerInDelayMinimum { get; private set; }

        public double TriggerInDelayMaximum { get; private set; }

        public double TriggerOutDelayMinimum { get; private set; }

        public double TriggerOutDelayMaximum { get; private set; }

        public double TriggerOutDelay
        {
            get { return _triggerOutDelay; }
            set { UpdateProperty(ref _triggerOutDelay, value); }
        }

        public double TriggerInDelay
        {
            get { return _triggerInDelay; }
            set { UpdateProperty(ref _triggerInDelay, value); }
        }

        /// <summary>
        /// Rebuilt from the maximum, two as the GetMask argument, the range units and a trailing
        /// ";" each time the in-delay range changes.
        /// </summary>
        public string TriggerInDelayMask
        {
            get { return _triggerInDelayMask; }
            set { UpdateProperty(ref _triggerInDelayMask, value); }
        }

        public string TriggerOutDelayMask
        {
            get { return _triggerOutDelayMask; }
            set { UpdateProperty(ref _triggerOutDelayMask, value); }
        }

        public IReadOnlyList<OptionDescriptor<VideoTriggerLevel>> VideoTriggerLevelOptions { get; private set; }

        public OptionDescriptor<VideoTriggerLevel> SelectedVideoTriggerLevelOption
        {
            get { return _selectedVideoTriggerLevelOption; }
            set { UpdateProperty(ref _selectedVideoTriggerLevelOption, value); }
        }

        public bool HideTriggerInPolarity
        {
            get { return _hideTriggerInPolarity; }
            set { UpdateProperty(ref _hideTriggerInPolarity, value); }
        }

        public bool HideTriggerOutDelay
        {
            get { return _hideTriggerOutDelay; }
            set { UpdateProperty(ref _hideTriggerOutDelay, value); }
        }

        #endregion Public Properties

        #region Private Methods
        private void ConfigureInTrigger(ITriggerController triggerController)
        {
            PolarityOptions = new List<OptionDescriptor<Interfaces.RawDataSource.Config.TriggerPolarity>>
            {
                new OptionDescriptor<TriggerPolarity>(TriggerPolarity.Negative, SPResource.Negative),
                new OptionDescriptor<TriggerPolarity>(TriggerPolarity.Positive, SPResource.Positive)
            };

            triggerController. TriggerInPolarityChange. StartWith (triggerController.TriggerInPolarity). Subscribe(p => 
            {
                // Gives null when the controller reports a polarity that is not one of the two
                // options.
                SelectedPolarityOption = PolarityOptions.FirstOrDefault(o => o.Option == p);
            }).DisposeWith (this);

            triggerController. TriggerInDelayRangeChange. StartWith (triggerController.TriggerInDelayRange). Subscribe(range =>
            {
                TriggerInDelayMinimum   = range.Min;
                TriggerInDelayMaximum   = range.Max;
                TriggerInDelayMask      = TriggerInDelayMaximum.GetMask(2) + @" " + range.Units + ";";
            }).DisposeWith (this);
            triggerController. TriggerInDelayChange.     StartWith(triggerController.TriggerInDelay). Subscribe(delay =>
            {
                TriggerInDelay       = delay;
            }).DisposeWith (this);
            // The filter skips selections equal to the controller's current polarity, so setting
            // the property from the controller does not trigger a write back. A null selection
            // passes the filter, and SetTrigger then returns early in In mode.
            this.     WhenAnyValue(x => x.SelectedPolarityOption).Where(p => p?.Option != triggerController.TriggerInPolarity).ObserveOnTaskScheduler().
            Subscribe(_ => SetTrigger(triggerController)).DisposeWith (this);
            // Differences within 0.0001 count as equal. With the controller at 1.5, a value of
            // 1.50005 makes no call, while 1.6 calls SetTrigger.
            this.     WhenAnyValue(x => x.TriggerInDelay).Where(delay => Math.Abs(delay - triggerController.TriggerInDelay) > 0.0001).ObserveOnTaskScheduler().
                Subscribe(_ => SetTrigger(triggerController)).DisposeWith (this);
        }

        private void ConfigureOutTrigger(ITriggerController triggerController)
        {
            // The out-delay range is read once here, unlike the in-delay range, which follows
            // TriggerInDelayRangeChange.
            TriggerOutDelayMinimum                                                                               = triggerController.TriggerOutDelayRange.Min;
            TriggerOutDelayMaximum                                                                               = triggerController.TriggerOutDelayRange.Max;
            TriggerOutDelayMask                                                                                  = TriggerOutDelayMaximum.GetMask(2) + @" " + triggerController.TriggerOutDelayRange.Units + ";";
            triggerController.  TriggerOutDelayChange.   StartWith(triggerController.TriggerOutDelay). Subscribe(delay => { TriggerOutDelay       = delay; }).DisposeWith (this);
            this.               WhenAnyValue(x => x.TriggerOutDelay).Where(delay => Math.Abs(delay - triggerController.TriggerOutDelay) > 0.0001).
                ObserveOnTaskScheduler().Subscribe(_ => SetTrigger(triggerController)).DisposeWith (this);
        }

        private void ConfigureTriggerOptions(ITriggerController triggerController)
        {
            // Off and In are always offered, and Out is offered only when the controller supports
            // it.
            var triggerOptions = new List<OptionDescriptor<TriggerMode>>
            {
                new OptionDescriptor<TriggerMode>(TriggerMode.Off, SPResource.Off, SPResource.CaptureInCWMode),
                new OptionDescriptor<TriggerMode>(TriggerMode.In, SPResource.In, SPResource.CaptureInInTriggerMode)
            };

            if (triggerController.IsTriggerOutSupported)
            {
                triggerOptions.Add(new OptionDescriptor<TriggerMode>(TriggerMode.Out, SPResource.Out, null));
            }
            
            TriggerOptions = triggerOptions;

            triggerController.TriggerModeChange.StartWith(triggerController.TriggerMode).Subscribe(m =>
            {
                SelectedTriggerOption = TriggerOptions.FirstOrDefault(o => o.Option == m);
            }).DisposeWith(this);

            // The filter skips a selection that already equals the controller's mode, so syncing
            // from the controller does not loop back into SetTrigger.
            this.WhenAnyValue(x => x.SelectedTriggerOption).Where(t => t?.Option != triggerController.TriggerMode).ObserveOnTaskScheduler()
                .Subscribe(_ => SetTrigger(triggerController)).DisposeWith(this);

            // Runs on the UI scheduler because it changes the list bound to the UI. The checks
            // make it idempotent, so repeated values never add a second Out entry or remove a
            // missing one.
            this.WhenAnyValue(x => x.HideOutTrigger).StartWith(HideOutTrigger).ObserveOnUIScheduler().Subscribe(hide =>
            {
                // When Out is unsupported it was never added, so hiding or showing does nothing.
                if (!triggerController.IsTriggerOutSupported)
                {
                    return;
                }

                var out_ = triggerOptions.FirstOrDefault(o => o.Option == TriggerMode.Out);

                if (hide && out_ != null)
                {
                    triggerOptions.Remove(out_);
                }
                else if (!hide && out_ == null)
                {
                    // The restored entry is appended, which puts it last again because Off and In
                    // are never removed.
                    triggerOptions.Add(new OptionDescriptor<TriggerMode>(TriggerMode.Out, SPResource.Out, null));
                }
            }).DisposeWith(this);
        }

        private void ConfigureVideoTriggerOptions(ITriggerController triggerController)
        {
            // Builds one option per level the controller reports, each labelled with the level's
            // Value.
            VideoTriggerLevelOptions = triggerController
                                       .VideoTriggerLevels
                                       .Select(l => new OptionDescriptor<VideoTriggerLevel>(l, l.Value))
                                       .ToList();

            triggerController.VideoTriggerLevelChange.StartWith(triggerController.VideoTriggerLevel).Subscribe(l =>
            {
                // Uses Equals rather than ==, so matching relies on VideoTriggerLevel's equality.
                SelectedVideoTriggerLevelOption = VideoTriggerLevelOptions.FirstOrDefault(o => o.Option.Equals(l));
            }).DisposeWith(this);

            // There is no comparison with the controller's current level here, so each non-null
            // selection is sent to the controller, including the one just set from it. The Off
            // level disables the video trigger, and any other level enables it.
            this.WhenAnyValue(x => x.SelectedVideoTriggerLevelOption).Where(v => v != null).ObserveOnTaskScheduler().Subscribe(l =>
            {
                if (l.Option.Equals(VideoTriggerLevel.Off))
                {
                    triggerController.DisableVideoTrigger();
                }
                else
                {
                    triggerController.EnableVideoTrigger(l.Option);
                }
            });
        }

        /// <summary>
        /// Uses the current values of every related property, not the one that changed, so a single
        /// call always carries the whole selected configuration.
        /// </summary>
        private void SetTrigger(ITriggerController triggerController)
        {
            lock (_gate)
            {
                // A missing mode selection counts as Off and turns the trigger off.
                var m = SelectedTriggerOption?.Option ?? TriggerMode.Off;

                switch (m)
                {
                    case TriggerMode.Off:
                        triggerController.DisableTrigger();
                        break;
                    case TriggerMode.In:
                        // In mode needs a polarity, so without one nothing is sent to the
                        // controller.
                        if (SelectedPolarityOption == null)
                        {
                            return;
                        }

                        triggerController.EnableTriggerIn(SelectedPolarityOption.Option, TriggerInDelay);
                        break;
                    case TriggerMode.Out:
                        // Out mode only takes the out delay; polarity and in delay are ignored.
                        triggerController.EnableTriggerOut(TriggerOutDelay);
                        break;
                    default:
                        // Reached only by a TriggerMode value other than Off, In and Out.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion Private Methods
    }
}
