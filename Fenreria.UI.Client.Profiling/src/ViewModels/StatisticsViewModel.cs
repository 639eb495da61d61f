/*
 * Keeps a statistics panel's mode, frame count and period in two-way sync with an
 * IStatisticsController. The constructor builds the four mode options and then wires pairs of
 * reactive pipelines. In one direction, user edits are debounced, checked against the controller's
 * current value and passed to Configure on the task scheduler. In the other, controller change
 * streams, seeded with the current value through StartWith, write back into the properties. The
 * comparisons in each filter keep one direction from echoing the other's update.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using DynamicData.Binding;
using ReactiveUI;
using static EvsaLix.UI.ViewModels.ViewModelExtensions;

namespace Fenreria.UI.Client.ViewModels
{
    [PublicAPI]
    public class StatisticsViewModel : ViewModelBase
    {
        #region Private Fields

        private readonly ObservableAsPropertyHelper<bool> _frameCountEnabled;

        private readonly ObservableAsPropertyHelper<bool> _periodEnabled;

        private readonly IStatisticsController _statisticsController;

        private int _frameCount;

        private ObservableCollectionExtended<OptionDescriptor<StatisticMode>> _modes;

        private TimeSpan _period;

        private OptionDescriptor<StatisticMode> _selectedMode;

        #endregion Private Fields

        #region Public Constructors

        public StatisticsViewModel(IStatisticsController statisticsController)
        {
            _statisticsController = statisticsController ?? throw new ArgumentNullException(nameof(statisticsController));

            // The coercion lambda maps a period of zero or fewer seconds to one second; for
            // example, 0 s or -3 s becomes 1 s, and positive periods pass through unchanged.
            this.CoerceProperty(x => x.Period, period => period.TotalSeconds > 0 ? period : TimeSpan.FromSeconds(1));

            Modes = new ObservableCollectionExtended<OptionDescriptor<StatisticMode>>
                    {
                        new OptionDescriptor<StatisticMode>(StatisticMode.Frames, SPResource.Frames, SPResource.StatisticModeFramesDescription),
                        new OptionDescriptor<StatisticMode>(StatisticMode.Window, SPResource.RunningWindow, SPResource.StatisticModeWindowDescription),
                        new OptionDescriptor<StatisticMode>(StatisticMode.Time, SPResource.Time, SPResource.StatisticModeTimeDescription),
                        new OptionDescriptor<StatisticMode>(StatisticMode.Continuous, SPResource.Continuous, SPResource.StatisticModeContinuousDescription)
                    };

            // Gives SelectedMode a value before the enabled-state helpers subscribe. The mode
            // pipeline below drops this first value with Skip(1), so it is never sent to the
            // controller.
            SelectedMode = Modes[0];

            // Frame count can be edited only in Frames and Window mode, since those are the two
            // modes whose Configure branch reads FrameCount.
            _frameCountEnabled =
                this.WhenAnyValue(x => x.SelectedMode)
                    .Select(m => m != null && (m.Option == StatisticMode.Frames || m.Option == StatisticMode.Window))
                    .ToProperty(this, x => x.IsFrameCountEnabled);

            AddDisposable(_frameCountEnabled);

            _periodEnabled =
                this.WhenAnyValue(x => x.SelectedMode)
                    .Select(m => m != null && m.Option == StatisticMode.Time)
                    .ToProperty(this, x => x.IsPeriodEnabled);

            AddDisposable(_periodEnabled);

            // This default is set before the period pipelines subscribe. The controller's own
            // time, applied by the pipeline further down, replaces it whenever the two differ.
            Period = TimeSpan.FromSeconds(5);

            // Only debounced counts that differ from the controller and arrive in Frames or Window
            // mode reconfigure the controller. Configure reads FrameCount and SelectedMode again
            // when it runs rather than using the emitted value.
            Observable.Where(this.WhenAnyValue(x => x.FrameCount)
                                    .DebounceUserInput(), fc => _statisticsController.FrameCount != fc &&
                                                                (SelectedMode?.Option == StatisticMode.Frames ||
                                                                 SelectedMode?.Option == StatisticMode.Window))
                      .ObserveOnTaskScheduler()
                      .Subscribe(_ => Configure(SelectedMode.Option))
                      .DisposeWith(this);

            // Starts FrameCount at the controller's current count and then follows each change.
            // Unlike the other pipelines, this one is not moved onto the task scheduler.
            Observable.StartWith(_statisticsController.FrameCountChange, _statisticsController.FrameCount)
                      .Subscribe(fc => FrameCount = fc)
                      .DisposeWith(this);

            // Same pattern as the frame-count pipeline: a debounced period reaches the controller
            // only in Time mode and only when it differs from the controller's Time.
            Observable.Where(this.WhenAnyValue(x => x.Period)
                                 .DebounceUserInput(), t => _statisticsController.Time != t &&
                                                            SelectedMode?.Option == StatisticMode.Time)
                      .ObserveOnTaskScheduler()
                      .Subscribe(t => Configure(SelectedMode.Option))
                      .DisposeWith(this);

            // The Period != t check skips values the view model already holds, so a controller
            // update does not start another round trip.
            Observable.Where(Observable.StartWith(_statisticsController.TimeChange, _statisticsController.Time), t => Period != t)
                      .ObserveOnTaskScheduler()
                      .Subscribe(t => Period = t)
                      .DisposeWith(this);

            // After the initial value, a mode the user picks reconfigures the controller unless
            // the controller already runs in that mode.
            Observable.Where(this.WhenAnyValue(x => x.SelectedMode)
                                 .Skip(1)
                                 .Where(m => m != null)
                                 .Select(m => m.Option), m => !(_statisticsController.CurrentMode == m))
                      .ObserveOnTaskScheduler()
                      .Subscribe(Configure)
                      .DisposeWith(this);

            Observable.Where(Observable.StartWith(_statisticsController.CurrentModeChange,
                                                  _statisticsController.CurrentMode), m =>
                                 SelectedMode == null || !(SelectedMode.Option == m))
                      .ObserveOnTaskScheduler()
                      .Subscribe(m =>
                                 {
                                     // FirstOrDefault yields null for a mode with no entry in
                                     // Modes. The filter above then lets any later controller mode
                                     // through, because SelectedMode is null.
                                     SelectedMode = Modes.FirstOrDefault(am => am.Option == m);
                                 })
                      .DisposeWith(this);

            ResetStatisticsCommand =
                ReactiveCommand.CreateFromTask(async _ => { await Task.Run(() => { _statisticsController.ResetStatistics(); }); })
                               .DisposeWith(this);
        }

        #endregion Public Constructors

        #region Public Properties

        public ReactiveCommand<Unit, Unit> ResetStatisticsCommand { get; }

        #endregion Public Properties

        public bool IsFrameCountEnabled => _frameCountEnabled.Value;

        public bool IsPeriodEnabled => _periodEnabled.Value;

        public TimeSpan Period
        {
            get => _period;
            // SuppressOnEqualValues is used only for Period. FrameCount and SelectedMode use
            // UpdateProperty's default option.
            set => UpdateProperty(ref _period, value, PropertyUpdateOption.SuppressOnEqualValues);
        }

        public int FrameCount
        {
            get => _frameCount;
            set => UpdateProperty(ref _frameCount, value);
        }

        public ObservableCollectionExtended<OptionDescriptor<StatisticMode>> Modes
        {
            get => _modes;
            private set => UpdateProperty(ref _modes, value);
        }

        public OptionDescriptor<StatisticMode> SelectedMode
        {
            get => _selectedMode;
            set => UpdateProperty(ref _selectedMode, value);
        }

        #region Private Methods

        /// <summary>
        /// Translates a mode into the matching controller call. Frames and Window both pass the
        /// current FrameCount, Time passes Period, and any other value makes no call.
        /// </summary>
        private void Configure(StatisticMode mode)
        {
            switch (mode)
            {
                case StatisticMode.Frames:
                    _statisticsController.EnableFrameCount(FrameCount);
                    return;

                case StatisticMode.Window:
                    _statisticsController.EnableWindow(FrameCount);
                    return;

                case StatisticMode.Time:
                    _statisticsController.EnableTime(Period);
                    return;

                case StatisticMode.Continuous:
                    _statisticsController.EnableContinuous();
                    break;
            }
        }

        #endregion Private Methods
    }
}
