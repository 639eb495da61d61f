using System;
using System.Collections.Generic;
using EvsaLix.Results;

namespace EvsaLix.UI.Charts
{
    /// <summary>
    /// Contains a collection of <see cref="ChartHost"/> instances that can host a variety of chart types.
    /// </summary>
    public interface IChartsController
    {
        /// <summary>
        /// Returns a read-only collection of chart hosts.
        /// </summary>
        IReadOnlyList<ChartHost> Hosts { get; }

        /// <summary>
        /// An observable sequence that fires when a new host gets added to this controller.
        /// </summary>
        IObservable<ChartHost> HostAdded { get; }

        /// <summary>
        /// An observable sequence that fires when a host is removed from this controller.
        /// </summary>
        IObservable<ChartHost> HostRemoved { get; }


        /// <summary>
        /// An observable sequence that fires when a chart is enabled.
        /// </summary>
        IObservable<ChartIdentifier> ChartEnabled { get; }

        /// <summary>
        /// An observable sequence that fires when a chart is disabled.
        /// </summary>
        IObservable<ChartIdentifier> ChartDisabled { get; }

        /// <summary>
        /// Returns a read-only collection of chart identifiers.
        /// </summary>
        IReadOnlyList<ChartIdentifier> Charts { get; }

        /// <summary>
        /// Disables enabled charts linked to the specified <see cref="ChartIdentifier"/>.
        /// </summary>
        /// <param name="identifier">Chart identifier.</param>
        void DisableChart(ChartIdentifier identifier);

        /// <summary>
        /// Enables a chart for the specified <see cref="ResultValueIdentifier"/>.
        /// </summary>
        /// <param name="identifier">Result value identifier.</param>
        /// <returns>ChartSubscription.</returns>
        ChartSubscription EnableChart(ResultValueIdentifier identifier);

        /// <summary>
        /// Enables a chart for the specified <see cref="ResultValueIdentifier"/> and <see cref="ChartHost"/>.
        /// </summary>
        /// <param name="identifier">Result value identifier.</param>
        /// <param name="requestedHost">Chart host.</param>
        /// <returns>ChartSubscription.</returns>
        ChartSubscription EnableChart(ResultValueIdentifier identifier, ChartHost requestedHost);

        /// <summary>
        /// Finds enabled charts linked to the specified <see cref="ResultValueIdentifier"/>.
        /// </summary>
        /// <param name="identifier">Result value identifier.</param>
        /// <returns>Chart identifiers.</returns>
        IReadOnlyList<ChartIdentifier> FindCharts(ResultValueIdentifier identifier);

        /// <summary>
        /// Returns a list of <see cref="ResultValueIdentifier"/> objects linked to a specific <see cref="ChartHost"/>.
        /// </summary>
        IReadOnlyList<ResultValueIdentifier> GetResultsForHost(ChartHost host);

        /// <summary>
        /// Event that marks when all charts have been cleared (from the <see cref="ChartHost"/> instance).
        /// </summary>
        event EventHandler<EventArgs> ClearOccured;
    }
}
