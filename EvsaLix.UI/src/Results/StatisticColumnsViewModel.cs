/*
 * Keeps statistic columns in a keyed cache and exposes two sorted, UI-bound views of it: every
 * column, and only the enabled ones. On first activation it asks the display info provider about
 * each standard statistic and adds one column per statistic. After that, EnableStatistic and
 * DisableStatistic switch columns by identifier, and the pipelines move them between the views.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.Results {
    public class StatisticColumnsViewModel : ViewModelBase {
        private readonly ReadOnlyObservableCollection<ResultColumnViewModel> _allStatisticColumns;
        private readonly ReadOnlyObservableCollection<ResultColumnViewModel> _enabledStatisticColumns;
        private readonly IResultDisplayInfoProvider _resultDisplayInfoProvider;
        private readonly SourceCache<ResultColumnViewModel, StatisticIdentifier> _statisticColumns;

        public StatisticColumnsViewModel(IResultDisplayInfoProvider resultDisplayInfoProvider) {
            _resultDisplayInfoProvider = resultDisplayInfoProvider;

            // Columns are keyed by their Id cast to StatisticIdentifier, so AddOrUpdate with an
            // existing key replaces the column instead of adding a second one.
            _statisticColumns = new SourceCache<ResultColumnViewModel, StatisticIdentifier>(vm => (StatisticIdentifier)vm.Id);
            // AutoRefresh re-sorts a column when its SortOrder changes; ObserveOnUIScheduler
            // applies the bound collection's changes on the UI scheduler, and DisposeWith ties the
            // subscription to this view model.
            _statisticColumns.Connect()
                             .AutoRefresh(x => x.SortOrder)
                             .Sort(SortExpressionComparer<ResultColumnViewModel>.Ascending(x => x.SortOrder))
                             .ObserveOnUIScheduler()
                             .Bind(out _allStatisticColumns)
                             .Subscribe()
                             .DisposeWith(this);

            // The second AutoRefresh on IsEnabled makes the filter re-evaluate when a column is
            // switched, so it moves in or out of EnabledStatistics without being re-added. The
            // filter does not keep the order, so the enabled columns are sorted after it.
            _statisticColumns.Connect()
                             .AutoRefresh(x => x.SortOrder)
                             .Sort(SortExpressionComparer<ResultColumnViewModel>.Ascending(x => x.SortOrder))
                             .AutoRefresh(x => x.IsEnabled)
                             .Filter(x => x.IsEnabled)
                             .Sort(SortExpressionComparer<ResultColumnViewModel>.Ascending(x => x.SortOrder))
                             .ObserveOnUIScheduler()
                             .Bind(out _enabledStatisticColumns)
                             .Subscribe()
                             .DisposeWith(this);

            // Runs on every activation; the guard in ConfigureStatistics keeps the columns from
            // being built twice.
            this.WhenActivated(async _ => await ConfigureStatistics());
        }

        public ReadOnlyObservableCollection<ResultColumnViewModel> Statistics => _allStatisticColumns;
        public ReadOnlyObservableCollection<ResultColumnViewModel> EnabledStatistics => _enabledStatisticColumns;

        /// <summary>
        /// Lookup yields an optional and Match acts only when the key exists, so unknown
        /// identifiers are ignored here and in EnableStatistic.
        /// </summary>
        public void DisableStatistic(StatisticIdentifier identifier) {
            _statisticColumns.Lookup(identifier)
                             .Match(s => s.Disable());
        }

        public void EnableStatistic(StatisticIdentifier identifier) {
            _statisticColumns.Lookup(identifier)
                             .Match(s => s.Enable());
        }

        private async Task ConfigureStatistics() {
            // A non-empty collection means an earlier activation already built the columns.
            if (_allStatisticColumns.Count > 0) {
                return;
            }

            foreach (var statistic in StatisticIdentifiers.StandardStatistics) {
                // Statistics are fetched one at a time in the order StandardStatistics yields
                // them; display order still comes from SortOrder.
                var displayInfo = await _resultDisplayInfoProvider.GetStatisticDisplayInfo(statistic).ConfigureAwait(false);
                // Field indexes by the statistic name and reads Value, e.g. name X gives the path
                // [X].Value.
                var vm = new ResultColumnViewModel {
                    Id = statistic.Name,
                    Field = "[" + statistic.Name + "].Value",
                    SortOrder = displayInfo.SortOrder,
                    Header = displayInfo.DisplayName
                };
                _statisticColumns.AddOrUpdate(vm);
            }
        }
    }
}
