using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using EvsaLix.Results;

namespace EvsaLix.UI.Charts
{
    /// <inheritdoc />
    public class ChartsController : DisposableBase, IChartsController
    {
        private readonly object _chartGate = new object();
        private readonly Subject<ChartIdentifier> _chartDisabledObservable;
        private readonly Subject<ChartIdentifier> _chartEnabledObservable;
        private readonly List<ChartIdentifier> _charts;
        private readonly Dictionary<ChartHost, IList<ChartSubscription>> _chartsMap;
        private readonly Subject<ChartHost> _hostAddedObservable;
        private readonly Dictionary<ChartHost, RefCountDisposable> _hostDisposables;
        private readonly Subject<ChartHost> _hostRemovedObservable;
        private readonly object _hostGate = new object();
        private readonly List<ChartHost> _hosts;
        private readonly Dictionary<ChartIdentifier, RefCountDisposable> _subscriptionDisposables;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ChartsController()
        {
            _hosts = new List<ChartHost>();
            _subscriptionDisposables = new Dictionary<ChartIdentifier, RefCountDisposable>();
            _hostDisposables = new Dictionary<ChartHost, RefCountDisposable>();
            _chartsMap = new Dictionary<ChartHost, IList<ChartSubscription>>();
            _charts = new List<ChartIdentifier>();

            _hostAddedObservable = new Subject<ChartHost>().DisposeWith(this);
            // The subjects are fed from several threads after the locks are released. Synchronize
            // keeps one subscriber's notifications from overlapping.
            HostAdded = _hostAddedObservable.Synchronize();
            _hostRemovedObservable = new Subject<ChartHost>().DisposeWith(this);
            HostRemoved = _hostRemovedObservable.Synchronize();

            _chartEnabledObservable = new Subject<ChartIdentifier>().DisposeWith(this);
            ChartEnabled = _chartEnabledObservable.Synchronize();
            _chartDisabledObservable = new Subject<ChartIdentifier>().DisposeWith(this);
            ChartDisabled = _chartDisabledObservable.Synchronize();
        }

        /// <summary>
        /// The current set of hosts.
        /// </summary>
        public IReadOnlyList<ChartHost> Hosts => _hosts;

        /// <summary>
        /// Raised whenever a host is added.
        /// </summary>
        public IObservable<ChartHost> HostAdded { get; }

        /// <summary>
        /// Raised whenever a host is removed.
        /// </summary>
        public IObservable<ChartHost> HostRemoved { get; }

        /// <summary>
        /// Raised whenever a chart is enabled.
        /// </summary>
        public IObservable<ChartIdentifier> ChartEnabled { get; }

        /// <summary>
        /// Raised whenever a chart is disabled.
        /// </summary>
        public IObservable<ChartIdentifier> ChartDisabled { get; }

        public event EventHandler<EventArgs> ClearOccured
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The current set of charts.
        /// </summary>
        /// <remarks>
        /// This method will never return null
        /// </remarks>
        public IReadOnlyList<ChartIdentifier> Charts => _charts;

        /// <summary>
        /// Enable chart for the given result value identifier.
        /// </summary>
        /// <param name="identifier">The result value identifier.</param>
        /// <returns>The chart subscription.</returns>
        public ChartSubscription EnableChart(ResultValueIdentifier identifier)
        {
            // A null host makes FindHost create a new host, so a result value with no chart gets a
            // host of its own. Otherwise the host of the first matching chart is reused.
            ChartHost host = null;

            lock (_chartGate)
            {
                foreach (var chart in _charts)
                {
                    if (chart.ResultValueIdentifier == identifier)
                    {
                        host = chart.Host;
                        break;
                    }
                }
            }

            // This runs outside _chartGate. If the found host is removed before FindHost runs, a
            // fresh host is created instead.
            var hostSubscription = FindHost(host);

            return EnableChartInternal(identifier, hostSubscription);
        }

        /// <summary>
        /// Enable chart for the given result value identifier on a given host.
        /// </summary>
        /// <param name="identifier">The result value identifier.</param>
        /// <param name="requestedHost">The requested host.</param>
        /// <returns>The chart subscription.</returns>
        public ChartSubscription EnableChart(ResultValueIdentifier identifier, ChartHost requestedHost)
        {
            return EnableChartInternal(identifier, FindHost(requestedHost));
        }

        /// <summary>
        /// Find charts associated with a given result value identifier.
        /// </summary>
        /// <param name="descriptor">The result value descriptor.</param>
        /// <returns>The charts.</returns>
        /// <remarks>
        /// This method will never return null.
        /// </remarks>
        public IReadOnlyList<ChartIdentifier> FindCharts(ResultValueIdentifier descriptor)
        {
            lock (_chartGate)
            {
                // Copied under the lock, so callers get a snapshot that later changes do not
                // affect.
                return _charts.Where(c => c.ResultValueIdentifier == descriptor).ToList();
            }
        }

        /// <summary>
        /// Get a set of result value descriptors for a given host.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>The result value descriptors.</returns>
        /// <remarks>
        /// This method will never return null.
        /// </remarks>
        public IReadOnlyList<ResultValueIdentifier> GetResultsForHost(ChartHost host)
        {
            lock (_chartGate)
            {
                // An unknown host or a null list yields an empty list, never null.
                if (!_chartsMap.ContainsKey(host)) return new List<ResultValueIdentifier>();
                IList<ChartSubscription> subscriptions = _chartsMap[host];

                // Grouping collapses repeated subscriptions to the same result value. For example,
                // three subscriptions covering two result values yield two entries.
                return subscriptions == null
                    ? new List<ResultValueIdentifier>()
                    : subscriptions.GroupBy(s => s.Identifier.ResultValueIdentifier).Select(g => g.Key).ToList();
            }
        }

        /// <summary>
        /// Disable chart for a given result value descriptor on a given host.
        /// </summary>
        /// <param name="identifier">The chart identifier.</param>
        public void DisableChart(ChartIdentifier identifier)
        {
            lock (_chartGate)
            {
                if (!_chartsMap.ContainsKey(identifier.Host)) return;

                IList<ChartSubscription> subscriptions = _chartsMap[identifier.Host];
                if (subscriptions == null) return;
                // The list is copied first because disposing a subscription can end the chart, and
                // RemoveChart then removes entries from this same list. Each disposal releases one
                // reference, so the chart is removed only with its last subscription.
                List<ChartSubscription> found = subscriptions.Where(s => s.Identifier == identifier).ToList();

                foreach (ChartSubscription chartSubscription in found) chartSubscription.Dispose();
            }
        }

        /// <summary>
        /// Each call adds one reference to the chart's ref-count. The chart enters _charts on the
        /// first call and leaves through RemoveChart when the last ChartSubscription is disposed.
        /// </summary>
        private ChartSubscription EnableChartInternal(ResultValueIdentifier resultValueIdentifier, ChartHostSubscription hostSubscription)
        {
            ChartIdentifier chartIdentifier = new ChartIdentifier(resultValueIdentifier, hostSubscription.Host);

            bool raiseChartEnabled = false;

            RefCountDisposable disposable;
            IDisposable chartDisposable;
            lock (_chartGate)
            {
                if (!_subscriptionDisposables.ContainsKey(chartIdentifier))
                {
                    raiseChartEnabled = true;

                    // RemoveChart runs only after both the primary handle (disposed below) and
                    // every handle from GetDisposable are disposed.
                    disposable = new RefCountDisposable(Disposable.Create(() => { RemoveChart(chartIdentifier); }));
                    _subscriptionDisposables.Add(chartIdentifier, disposable);
                    _charts.Add(chartIdentifier);
                }
                else
                {
                    disposable = _subscriptionDisposables[chartIdentifier];
                }

                IDisposable innerDisposable = disposable.GetDisposable();
                // Releasing under _chartGate makes RemoveChart drop the entry from
                // _subscriptionDisposables in the same lock hold. A concurrent call therefore
                // cannot pick up a ref-count that has already fired. Monitor locks are reentrant,
                // so RemoveChart's own lock does not deadlock.
                chartDisposable = Disposable.Create(() => { lock (_chartGate) innerDisposable.Dispose(); });
            }

            // Raised outside the lock so subscribers can call back into the controller.
            if (raiseChartEnabled)
                _chartEnabledObservable.OnNext(chartIdentifier);

            // Drops the primary handle so that only subscriptions keep the chart alive. This must
            // follow GetDisposable, because with the count at zero it would remove the chart at
            // once. For an existing entry this repeated Dispose has no effect.
            disposable.Dispose();

            return GetChartSubscription(chartIdentifier, chartDisposable, hostSubscription);
        }

        /// <summary>
        /// A host not in _hosts, including null, is replaced by a newly created host, so the
        /// returned Host can differ from the requested one. With addIfMissing false, null is
        /// returned instead.
        /// </summary>
        private ChartHostSubscription FindHost(ChartHost requestedHost = null, bool addIfMissing = true)
        {
            bool raiseHostAdded = false;

            RefCountDisposable disposable;
            lock (_hostGate)
            {
                if (!_hosts.Contains(requestedHost))
                {
                    if (!addIfMissing) return null;

                    requestedHost = new ChartHost();

                    _hosts.Add(requestedHost);

                    raiseHostAdded = true;
                }

                disposable = _hostDisposables.GetOrAddValue(requestedHost,
                    () => new RefCountDisposable(Disposable.Create(() => { RemoveHost(requestedHost); })));
            }

            // Taken before the primary handle is dropped below, so a new host's count does not
            // reach zero here.
            IDisposable hostDisposable = disposable.GetDisposable();

            if (raiseHostAdded)
                _hostAddedObservable.OnNext(requestedHost);

            // Only subscriptions keep the host alive from here on. Repeated calls for an existing
            // host have no effect.
            disposable.Dispose();

            return new ChartHostSubscription(hostDisposable, requestedHost);
        }

        /// <summary>
        /// Get the chart subscription for a given result value descriptor and host.
        /// </summary>
        /// <param name="identifier">The chart identifier.</param>
        /// <param name="chartDisposable">The disposable to use for the chart.</param>
        /// <param name="hostSubscription">The result subscription.  This is use to keep our host alive and removed when no charts are subscribed.</param>
        /// <returns>The chart subscription.</returns>
        private ChartSubscription GetChartSubscription(
            ChartIdentifier identifier,
            IDisposable chartDisposable,
            ChartHostSubscription hostSubscription)
        {
            // Disposing the subscription releases the chart reference and the host reference
            // together. The host is removed once its last subscription is gone.
            ChartSubscription subscription =
                new ChartSubscription(
                    new CompositeDisposable(new IDisposable[] { chartDisposable, hostSubscription }), identifier);

            IList<ChartSubscription> subscriptions;
            lock (_chartGate)
            {
                subscriptions = _chartsMap.GetOrAddValue(identifier.Host, () => new List<ChartSubscription>());
                subscriptions.Add(subscription);
            }

            return subscription;
        }

        private void RemoveChart(ChartIdentifier identifier)
        {
            lock (_chartGate)
            {
                if (_subscriptionDisposables.ContainsKey(identifier)) _subscriptionDisposables.Remove(identifier);

                if (_chartsMap.ContainsKey(identifier.Host))
                {
                    IList<ChartSubscription> subscriptions = _chartsMap[identifier.Host];
                    subscriptions?.RemoveAll(i => i.Identifier == identifier);
                }

                if (_charts.Contains(identifier)) _charts.Remove(identifier);
            }

            // This runs after RemoveChart's own lock, but when reached through a subscription's
            // dispose, the caller's _chartGate is still held.
            _chartDisabledObservable.OnNext(identifier);
        }

        private void RemoveHost(ChartHost host)
        {
            lock (_chartGate)
            {
                // Chart subscriptions still listed for the host are disposed before the host
                // itself is dropped.
                if (_chartsMap.ContainsKey(host))
                    foreach (ChartSubscription subscription in _chartsMap[host])
                        subscription.Dispose();
            }

            lock (_hostGate)
            {
                if (_hostDisposables.ContainsKey(host)) _hostDisposables.Remove(host);
                if (_hosts.Contains(host)) _hosts.Remove(host);
            }

            // Raised outside both locks.
            _hostRemovedObservable.OnNext(host);
        }
    }
}
