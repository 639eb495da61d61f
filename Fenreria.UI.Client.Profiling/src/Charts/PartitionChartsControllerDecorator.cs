/*
 * Wraps another charts controller and passes each chart call, list and observable straight through
 * to it. It adds one behaviour: when a non-null partition is removed, every chart whose result's
 * aperture name equals that partition's name is disabled. The removal subscription lives until
 * this decorator is disposed. ClearOccured accepts and drops handlers, so nothing subscribed
 * through the decorator is ever raised.
 */
using System;
using EvsaLix.Extensions;
using EvsaLix.UI.Charts;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Fenreria.UI.Client.Controllers;
using EvsaLix.Results;

namespace Fenreria.UI.Client.Charts
{
    public class PartitionChartsControllerDecorator : DisposableBase, EvsaLix.UI.Charts.IChartsController
    {
        private readonly EvsaLix.UI.Charts.IChartsController _controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionChartsControllerDecorator"/> class.
        /// </summary>
        /// <param name="controller">The controller to be decorated.</param>
        /// <param name="partitionsController">The partition controller.</param>
        public PartitionChartsControllerDecorator(EvsaLix.UI.Charts.IChartsController controller, IPartitionsController partitionsController)
        {
            _controller = controller;

            // disable any charts related to a deleted partition
            partitionsController.PartitionRemoved.Where(p => p != null).Subscribe(p =>
            {
                // The matches are copied with ToList before any are disabled, so the loop does not
                // enumerate Charts while DisableChart acts on the same wrapped controller. For
                // example, removing partition "P1" disables every chart whose ApertureName.Value
                // is "P1".
                foreach(var c in this.Charts.Where(c => c.ResultValueIdentifier.ApertureName.Value == p.Name).ToList())
                {
                    this.DisableChart(c);
                }
            }).DisposeWith(this);           
        }

        #region IChartsController

        public IReadOnlyList<ChartHost> Hosts => _controller.Hosts;

        public System.IObservable<ChartHost> HostAdded => _controller.HostAdded;

        public System.IObservable<ChartHost> HostRemoved => _controller.HostRemoved;

        /// <summary>
        /// Handlers are neither stored nor forwarded to the wrapped controller, so subscribers on
        /// this decorator never receive a clear notification.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ClearOccured
        {
            add { }
            remove { }
        }

        public System.IObservable<ChartIdentifier> ChartEnabled => _controller.ChartEnabled;

        public System.IObservable<ChartIdentifier> ChartDisabled => _controller.ChartDisabled;

        /// <summary>
        /// Read from the wrapped controller on each access, so the removal handler sees the charts
        /// that exist when the partition goes away, not a list taken at construction.
        /// </summary>
        public IReadOnlyList<ChartIdentifier> Charts => _controller.Charts;

        public void DisableChart(ChartIdentifier identifier)
        {
            _controller.DisableChart(identifier);
        }

        public ChartSubscription EnableChart(ResultValueIdentifier resultValueIdentifier)
        {
            return _controller.EnableChart(resultValueIdentifier);
        }

        public ChartSubscription EnableChart(ResultValueIdentifier resultValueIdentifier, ChartHost requestedHost)
        {
            return _controller.EnableChart(resultValueIdentifier, requestedHost);
        }

        public IReadOnlyList<ChartIdentifier> FindCharts(ResultValueIdentifier resultValueIdentifier)
        {
            return _controller.FindCharts(resultValueIdentifier);
        }

        public IReadOnlyList<ResultValueIdentifier> GetResultsForHost(ChartHost host)
        {
            return _controller.GetResultsForHost(host);
        }

        #endregion
    }
}
