using System;
using System.Reactive;
using System.Reactive.Linq;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;
namespace Fenreria.UI.Client.Charts
{/// <summary>
    /// view model for hosting the line profiler charts
    /// </summary>
    public class ProfilerChartsViewModel : ChartsViewModel
    {
        private readonly IDataSourceController _dataSourceController;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilerChartsViewModel"/> class.
        /// </summary>
        /// <param name="chartsController">The charts controller.</param>
        /// <param name="resultsProvider">The result display provider.</param>
        /// <param name="persisterSelector">The persister selector.</param>
        /// <param name="chartDataBuilder">The chart data builder.</param>
        /// <param name="statisticsController">The statistics controller.</param>
        /// <param name="dataSourceController">The data source controller its strip charts record by.</param>
        public ProfilerChartsViewModel(EvsaLix.UI.Charts.IChartsController chartsController,
                                                                IResultDisplayProvider resultsProvider,
                                                                IPersisterSelector persisterSelector,
                                                                IChartDataBuilder chartDataBuilder,
                                                                Fenreria.UI.Client.Controllers.IStatisticsController statisticsController,
                                                                IDataSourceController dataSourceController) :
                                                                base(chartsController, resultsProvider, persisterSelector, chartDataBuilder)
        {
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            // A statistics reset clears every strip chart so old values do not stay in the plots.
            statisticsController.StatisticsReset.Subscribe(_ =>
            {
                // The cast assumes every chart is a StripChartViewModel and throws
                // InvalidCastException otherwise.
                Charts.ForEach(c => ((StripChartViewModel)c).Reset());
            }).DisposeWith(this);
        }

        /// <summary>
        /// Its charts record only while the data source is open for acquisition.
        /// </summary>
        protected override StripChartViewModel CreateChartViewModel() => new ProfilerStripChartViewModel(ResultsProvider, PersisterSelector, ChartDataBuilder, _dataSourceController);
    }
}
