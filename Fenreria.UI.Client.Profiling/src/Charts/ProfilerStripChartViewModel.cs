/*
 * A strip chart view model that keeps a value only while the data source controller reports the
 * source as open for acquisition. All other chart behaviour comes from the base strip chart. The
 * status is read again for each value, so points arriving in any other state are dropped, not
 * buffered. Recording resumes with the first value after the status returns to OpenForAcquisition.
 */
using System;
using System.Reactive;
using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.UI.Client.Charts
{
    public class ProfilerStripChartViewModel : StripChartViewModel
    {
        private readonly Fenreria.UI.Client.Controllers.IDataSourceController _dataSourceController;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilerStripChartViewModel" /> class.
        /// </summary>
        /// <param name="resultProvider">The result display provider.</param>
        /// <param name="persisterSelector">The persister selector.</param>
        /// <param name="chartDataBuilder">The chart data builder.</param>
        /// <param name="dataSourceController">The data source controller.</param>
        /// <exception cref="ArgumentNullException">
        /// dataSourceController
        /// </exception>
        public ProfilerStripChartViewModel(IResultDisplayProvider resultProvider,
                                                                    IPersisterSelector persisterSelector,
                                                                    IChartDataBuilder chartDataBuilder,
                                                                    Fenreria.UI.Client.Controllers.IDataSourceController dataSourceController) :
                                                                    base(resultProvider, persisterSelector, chartDataBuilder)
        {
            // The controller is required because AddValue reads its status for every incoming
            // value.
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
        }

        protected override void AddValue(StripChartSeries series, StripSeriesValue value)
        {
            // This is an exact match on one status, so any other state, including one close to
            // acquisition, discards the value.
            if (_dataSourceController.CurrentDataSourceStatus == DataSourceStatus.OpenForAcquisition)
            {
                base.AddValue(series, value);
            }
        }
    }
}
