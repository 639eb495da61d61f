/*
 * Builds and tracks the statistic result columns (min, max, mean, standard deviation, sample size)
 * for a results view, and keeps each column's enabled state and width in persisted settings. All
 * columns live in one keyed source cache. That cache feeds two sorted, UI-bound views: one with
 * every column and one with only the enabled columns. Setup runs on the first activation and
 * creates the columns, their setting links, a tri-state "all enabled" flag, a toggle-all command
 * and a two-way sync of the reset-on-capture flag with the controller. Derived classes can gate
 * enabling through two virtual hooks, and each column's remembered choice is restored when
 * enabling is allowed again.
 */
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.ViewModels;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Fenreria.UI.Client.ViewModels
{
    public class StatisticDisplayCollection : ViewModelBase
    {
        private readonly ReadOnlyObservableCollection<ResultColumnViewModel> _allStatisticColumns;
        private readonly ReadOnlyObservableCollection<ResultColumnViewModel> _enabledStatisticColumns;
        /// <summary>
        /// Holds the last enabled choice per column, keyed by header text. It is filled from
        /// settings and from IsEnabled changes, and read back when enabling becomes allowed again,
        /// so a forced disable does not erase it.
        /// </summary>
        private readonly Dictionary<string, bool> _statisticsEnabledState;
        /// <summary>
        /// Keyed by each column's Field, so adding a column with an existing Field replaces it
        /// instead of duplicating it.
        /// </summary>
        private readonly SourceCache<ResultColumnViewModel, string> _statisticColumns = new SourceCache<ResultColumnViewModel, string>(vm => vm.Field);

        public StatisticDisplayCollection(IStatisticsController statisticsController, IPersisterSelector persisterSelector)
        {
            _statisticsEnabledState = new Dictionary<string, bool>();
            // Holds every column, re-sorted whenever a column's SortOrder changes and delivered on
            // the UI thread. It is exposed as Statistics.
            _statisticColumns.Connect()
                             .AutoRefresh(x => x.SortOrder)
                             .Sort(OrderedComparer<ResultColumnViewModel>.OrderBy(x => x.SortOrder))
                             .ObserveOnUIScheduler()
                             .Bind(out _allStatisticColumns)
                             .Subscribe()
                             .DisposeWith(this);
            // Holds the same sorted set, narrowed to columns whose IsEnabled is true. AutoRefresh
            // on IsEnabled makes a column enter or leave this view when it is toggled, and the
            // view's count drives AreAllStatisticsEnabled.
            _statisticColumns.Connect()
                             .AutoRefresh(x => x.SortOrder)
                             .Sort(OrderedComparer<ResultColumnViewModel>.OrderBy(x => x.SortOrder))
                             .AutoRefresh(x => x.IsEnabled)
                             .Filter(x => x.IsEnabled)
                             .ObserveOnUIScheduler()
                             .Bind(out _enabledStatisticColumns)
                             .Subscribe()
                             .DisposeWith(this);
            // Setup runs on activation rather than in the constructor, and the returned task is
            // already complete.
            this.WhenActivated(_ =>
            {
                return ConfigureStatistics(statisticsController, persisterSelector);
            });
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleAllStatisticsCommand { get; private set; }

        /// <summary>
        /// Reads false until activation setup has created the backing property.
        /// </summary>
        public bool? AreAllStatisticsEnabled => _areAllStatisticsEnabled != null ? _areAllStatisticsEnabled.Value : false;

        private ReadOnlyProperty<bool?> _areAllStatisticsEnabled;

        public ReadOnlyObservableCollection<ResultColumnViewModel> Statistics => _allStatisticColumns;

        private Task ConfigureStatistics(IStatisticsController statisticsController, IPersisterSelector persisterSelector)
        {
            // Check here in case control gets multiple activations.
            if (ResetStatisticsCommand != null) return Task.CompletedTask;
            // The command is assigned first so the guard above sees it as non-null on any later
            // activation.
            ResetStatisticsCommand = ReactiveCommand.CreateFromTask(async () => await Task.Run(statisticsController.ResetStatistics))
                                                    .DisposeWith(this);

            var columns = StatisticsConfiguration;

            var sortOrder = 1;
            foreach (var item in columns)
            {
                // For key "min" this gives Field "[min].Value" and SortOrder 1. Later keys get 2,
                // 3 and so on in enumeration order, and the header is the localized text.
                var column = new ResultColumnViewModel
                {
                    Field = $"[{item.Key}].Value",
                    SortOrder = (SortOrder)sortOrder++,
                    Header = item.Value.Item2
                };

                // Each column gets its own setting node under Results/Statistics/<key>, and
                // disposing the column ends its setting subscriptions.
                var persister = persisterSelector.Setup.Subscribe(EvsaLix.Configuration.SettingPath.Create(new[] {"Results", "Statistics", item.Key})).DisposeWith(column);

                // Links the column two ways to the "Enabled" setting, which defaults to true.
                // IsEnabled changes are written only while CanEnableStatistics allows it, and a
                // loaded value is applied to the column; both paths record the value in the
                // remembered state.
                persister
                        .Subscribe(
                                "Enabled",
                                column.WhenAnyValue(x => x.IsEnabled)
                                        .Where(_ => CanEnableStatistics())
                                        .Do(enabled => _statisticsEnabledState[column.Header] = enabled),
                                enabled =>
                                {
                                    if (enabled) column.Enable();
                                    else column.Disable();
                                    _statisticsEnabledState[column.Header] = enabled;
                                },
                                true)
                        .DisposeWith(column);
                // Links the width setting, which defaults to NaN, so a column has no stored width
                // until one is saved.
                persister
                        .Subscribe(
                                "ColumnWidth",
                                column.WhenAnyValue(x => x.Width),
                                width =>
                                {
                                    column.Width = width;
                                },
                                Double.NaN)
                        .DisposeWith(column);

                // Adding the column to the cache pushes it into both bound views.
                _statisticColumns.AddOrUpdate(column);
            }

            // Derives a tri-state from the enabled count: with 5 columns, 0 enabled gives false, 5
            // gives true and 3 gives null. StartWith emits at once, so the value is set before any
            // count changes.
            _areAllStatisticsEnabled = this.GetReadOnlyProperty(x => x.AreAllStatisticsEnabled,
                                                                _enabledStatisticColumns.ObserveReadOnlyCount()
                                                                                        .StartWith(_enabledStatisticColumns.Count)
                                                                                        .Select(_ =>
                                                                                        {
                                                                                            if (_enabledStatisticColumns.Count == 0) return false;
                                                                                            if (_enabledStatisticColumns.Count == _allStatisticColumns.Count) return true;
                                                                                            return (bool?) null;
                                                                                        }))
                                           .DisposeWith(this);

            var allowEnableStatisticsObservable = GetAllowEnableStatisticsObservable();

            // Applies the enabling gate to every column each time the gate emits.
            allowEnableStatisticsObservable
                    .Subscribe(canEnable =>
                    {
                        foreach (var column in Statistics)
                        {
                            // When enabling is blocked, columns are disabled and locked. When it
                            // is allowed, they unlock, and only those remembered as enabled are
                            // turned back on; the others stay disabled.
                            if (!canEnable)
                            {
                                column.Disable();
                                column.AllowToggle = false;
                            }
                            else
                            {
                                column.AllowToggle = true;
                                var isEnabled = _statisticsEnabledState[column.Header];
                                if (isEnabled)
                                {
                                    column.Enable();
                                }

                            }
                        }
                    })
                    .DisposeWith(this);

            // The command can execute only while enabling is allowed.
            ToggleAllStatisticsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // A mixed (null) or all-off state turns everything on; only a fully enabled set is
                // turned off.
                if (AreAllStatisticsEnabled == null || !AreAllStatisticsEnabled.Value)
                {
                    await Task.Run(EnableAllStatistics);
                }
                else
                {
                    await Task.Run(DisableAllStatistics);
                }

                // Raised so bindings re-read the tri-state after the bulk change.
                NotifyOfPropertyChange(nameof(AreAllStatisticsEnabled));
            },
                                        allowEnableStatisticsObservable.ObserveOnUIScheduler())
                                           .DisposeWith(this);

            // Mirrors the controller's flag into this view model, starting with its current value.
            statisticsController.ResetStatisticsOnCaptureEnableChange
                                .StartWith(statisticsController.ResetStatisticsOnCaptureEnable)
                                .Subscribe(v => ResetStatisticsOnCaptureEnable = v)
                                .DisposeWith(this);


            // Pushes edits back to the controller. The inequality check stops a value that just
            // arrived from the controller from being written back to it.
            this.WhenAnyValue(x => x.ResetStatisticsOnCaptureEnable)
                .Where(v => v != statisticsController.ResetStatisticsOnCaptureEnable)
                .Subscribe(v => statisticsController.ResetStatisticsOnCaptureEnable = v)
                .DisposeWith(this);


            // The backing property did not exist when bindings first read AreAllStatisticsEnabled,
            // so they are told to read it again.
            NotifyOfPropertyChange(nameof(AreAllStatisticsEnabled));

            return Task.CompletedTask;
        }

        private void DisableAllStatistics()
        {
            foreach (var column in Statistics)
            {
                column.Disable();
            }
        }

        private void EnableAllStatistics()
        {
            foreach (var column in Statistics)
            {
                column.Enable();
            }
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ResetStatisticsCommand { get; private set; }

        /// <summary>
        /// The key builds both the column Field and its setting path, and the second tuple item is
        /// the header text.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, string>> StatisticsConfiguration = new Dictionary<string, Tuple<string, string>>
        {
            {"min", Tuple.Create("Min", SPResource.Min)},
            {"max", Tuple.Create("Max", SPResource.Max)},
            {"mean", Tuple.Create("Mean", SPResource.Mean)},
            {"stddev", Tuple.Create("StdDev", SPResource.StdDev)},
            {"samplesize", Tuple.Create("SampleSize", SPResource.SampleSize)}
        };

        /// <summary>
        /// Bound to the UI and kept in sync with the controller by the two subscriptions in
        /// ConfigureStatistics.
        /// </summary>
        public bool ResetStatisticsOnCaptureEnable { get => _resetStatisticsOnCaptureEnable; set => UpdateProperty(ref _resetStatisticsOnCaptureEnable, value); }
        private bool _resetStatisticsOnCaptureEnable;

        /// <summary>
        /// Hook for derived classes: returning false stops IsEnabled changes from being saved or
        /// remembered.
        /// </summary>
        protected virtual bool CanEnableStatistics()
        {
            return true;
        }

        /// <summary>
        /// Hook for derived classes: each true or false value unlocks or locks all columns and the
        /// toggle-all command. The default emits true once.
        /// </summary>
        protected virtual IObservable<bool> GetAllowEnableStatisticsObservable()
        {
            return Observable.Return(true);
        }
    }
}
