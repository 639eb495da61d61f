/*
 * View model for choosing which statistics are shown: one toggle view model per statistic, each
 * with a command that asks a FilteredResultsListing to enable or disable that statistic on a
 * background task. A toggle-all operation applies the same enable or disable call to every
 * available statistic of the listing, depending on whether all are currently enabled.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.Results {
    public sealed class StatisticSelectionViewModel : ViewModelBase {
        private readonly ReadOnlyProperty<int> _statisticCount;
        private readonly SourceCache<StatisticToggleViewModel, StatisticIdentifier> _statisticToggles;
        private readonly ReadOnlyProperty<bool?> _areAllStatisticsEnabled;
        private readonly ReadOnlyObservableCollection<StatisticToggleViewModel> _enabledStatisticToggles;
        private readonly ReadOnlyObservableCollection<StatisticToggleViewModel> _sortedStatisticToggles;

        public ReactiveCommand<Unit, Unit> ToggleAllStatisticsCommand { get; set; }

        public ReadOnlyObservableCollection<StatisticToggleViewModel> StatisticSelectors => _sortedStatisticToggles;

        /// <summary>
        /// A missing backing property reads as false, which makes toggle-all enable everything.
        /// </summary>
        public bool? AreAllStatisticsEnabled => _areAllStatisticsEnabled != null ? _areAllStatisticsEnabled.Value : false;

        /// <summary>
        /// A missing backing property gives a count of zero.
        /// </summary>
        public int StatisticCount => _statisticCount?.Value ?? 0;

        /// <summary>
        /// Only true counts as all enabled; false or null enables every statistic. ToList snapshots
        /// AvailableStatistics before the calls, and the work runs on the thread pool.
        /// </summary>
        private Task ToggleAllStatistics(FilteredResultsListing resultsListing) {
            return Task.Run(() => {
                if (AreAllStatisticsEnabled == true) {
                    resultsListing.AvailableStatistics.ToList().ForEach(resultsListing.DisableStatistic);
                } else {
                    resultsListing.AvailableStatistics.ToList().ForEach(resultsListing.EnableStatistic);
                }
            });
        }

        public class StatisticToggleViewModel : ViewModelBase {
            private bool _isEnabled;

            public StatisticToggleViewModel(StatisticDisplayInfo displayInfo, FilteredResultsListing resultsListing) {
                DisplayInfo = displayInfo;
                ToggleCommand = ReactiveCommand.CreateFromTask(() => ToggleStatistic(resultsListing));
            }

            public StatisticDisplayInfo DisplayInfo { get; }

            public ReactiveCommand<Unit, Unit>ToggleCommand { get; }

            public bool IsEnabled {
                get => _isEnabled;
                internal set => UpdateProperty(ref _isEnabled, value);
            }

            /// <summary>
            /// IsEnabled is not changed here; after the listing call this only calls
            /// NotifyOfPropertyChange for IsEnabled, from the background thread.
            /// </summary>
            private Task ToggleStatistic(FilteredResultsListing resultsListing) {
                return Task.Run(() => {
                    if (IsEnabled) {
                        resultsListing.DisableStatistic(DisplayInfo.StatisticIdentifier);
                    } else {
                        resultsListing.EnableStatistic(DisplayInfo.StatisticIdentifier);
                    }

                    NotifyOfPropertyChange(nameof(IsEnabled));
                });
            }
        }
    }
}
