/*
 * Keeps one strip-chart view model per chart host in a cache keyed by host, and binds those view
 * models to a UI-facing collection. Host and chart events from the charts controller add or remove
 * hosts and series. Removing a host from the cache disables its series in the controller and
 * disposes its view model. Showing the control rebuilds the cache from the controller's current
 * hosts and charts, and hiding it clears every host. Drag-and-drop and the commands ask the
 * controller to enable charts on the thread pool; the controller's resulting events then update
 * the cache.
 */
using EvsaLix.UI.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GongSolutions.Wpf.DragDrop;
using System.Threading.Tasks;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using System.Windows;
using System.Collections.Generic;
using EvsaLix.UI.Views;
using EvsaLix.Results;
using EvsaLix.Extensions;
using EvsaLix.UI.Results;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.Charts
{
    public class ChartsViewModel : ViewModelBase, IVisibleAware, IDropHandler, IDropTarget
    {
        #region Types

        /// <summary>
        /// Links a host to the view model that draws its series; the host is the cache key, so a
        /// host can have only one pairing.
        /// </summary>
        private sealed class ChartHostPairing
        {
            public ChartHostPairing(ChartHost chartHost, StripChartViewModel stripChartViewModel)
            {
                ChartHost = chartHost;
                StripChartViewModel = stripChartViewModel;
            }

            public ChartHost ChartHost
            {
                get;
            }

            public StripChartViewModel StripChartViewModel
            {
                get;
            }
        }

        #endregion

        #region Fields

        private readonly ReadOnlyObservableCollection<StripChartViewModel> _charts;
        private readonly IChartsController _chartsController;
        private readonly SourceCache<ChartHostPairing, ChartHost> _chartHostSource;
        private bool _isButtonEnabled;
        private bool _isLoading;
        private bool _isVisible;

        #endregion

        #region Constructor

        public ChartsViewModel(
            IChartsController chartsController,
            IResultDisplayProvider resultsProvider, 
            IPersisterSelector persisterSelector, 
            IChartDataBuilder chartDataBuilder)
        {
            // The key selector makes AddOrUpdate with an already-present host replace that host's
            // pairing rather than add a second one.
            _chartHostSource = new SourceCache<ChartHostPairing, ChartHost>(h => h.ChartHost);
            _chartsController = chartsController ?? throw new ArgumentNullException(nameof(chartsController));
            ResultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
            PersisterSelector = persisterSelector ?? throw new ArgumentNullException(nameof(persisterSelector));
            ChartDataBuilder = chartDataBuilder;

            // Runs for every removal, whether from RemoveHost, CloseChart or ClearHosts: it
            // disables each of the host's series in the controller, then disposes the view model.
            // It iterates a copy of Series, so the loop is unaffected if disabling a chart changes
            // that collection.
            _chartHostSource.Connect()
                .ObserveOnTaskScheduler()
                .OnItemRemoved(p =>
                {
                    foreach (var series in p.StripChartViewModel.Series.ToList())
                    {
                        _chartsController.DisableChart(new ChartIdentifier(series.Identifier, p.ChartHost));
                    }
                    p.StripChartViewModel.TryDispose();
                })
                .Subscribe()
                .DisposeWith(this);

            // Projects each pairing to its view model and applies the changes on the UI scheduler,
            // because _charts is what the view binds to.
            _chartHostSource.Connect()
                .Transform(h => h.StripChartViewModel)
                .ObserveOnUIScheduler()
                .Bind(out _charts)
                .Subscribe()
                .DisposeWith(this);

            // The cache pipelines are connected before the controller subscriptions, so host and
            // chart events that arrive from here on go into a cache that is already being
            // observed.
            AttachToChartsController();
            CreateCommands();
        }

        #endregion

        #region Properties

        public IReadOnlyList<StripChartViewModel> Charts => _charts;

        public ReactiveCommand<object, Unit> AddResultCommand { get; private set; }
        public ReactiveCommand<object, Unit> CloseChartCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ResetChartsCommand { get; private set; }

        public bool IsLoading
        {
            get => _isLoading;
            private set => UpdateProperty(ref _isLoading, value);
        }

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => UpdateProperty(ref _isButtonEnabled, value);
        }

        /// <summary>
        /// Only results that allow charting get the copy effect and the overlay adorner; for any
        /// other data the effects are left as they were.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (!(dropInfo.Data is IChartableResult chartableResult) || !chartableResult.AllowCharting)
            {
                return;
            }

            dropInfo.Effects = DragDropEffects.Copy;
            dropInfo.DropTargetAdorner = typeof(ChartDropOverlayAdorner);
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (!(dropInfo.Data is IChartableResult chartableResult) || !chartableResult.AllowCharting)
            {
                return;
            }

            // The task is not awaited, so the drop returns at once while EnableChart runs on the
            // thread pool.
            AddResult(chartableResult.Identifier).Forget();
        }

        public bool CanHandleDrop(IDropInfo dropInfo)
        {
            return dropInfo.Data is IChartableResult chartableResult && chartableResult.AllowCharting;
        }

        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        protected IResultDisplayProvider ResultsProvider { get; }
        protected IPersisterSelector PersisterSelector { get; }
        protected IChartDataBuilder ChartDataBuilder { get; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The chart is shown through the controller's ChartEnabled event and ShowSeries, not
        /// directly here.
        /// </summary>
        private async Task AddResult(ResultValueIdentifier identifier)
        {
            await Task.Run(() => _chartsController.EnableChart(identifier)).ConfigureAwait(false);
        }

        /// <summary>
        /// A null request is a no-op. With a host, the chart is enabled on that host; otherwise the
        /// controller picks the target. ForceOpen sets IsVisible only after enabling, which starts
        /// the visibility rebuild.
        /// </summary>
        private async Task AddResult(ChartRequest request)
        {
            if (request != null)
            {
                if (request.Host != null)
                {
                    await Task.Run(() => _chartsController.EnableChart(request.Identifier, request.Host)).ConfigureAwait(false);
                }
                else
                {
                    await Task.Run(() => _chartsController.EnableChart(request.Identifier)).ConfigureAwait(false);
                }
                if (request.ForceOpen && !IsVisible)
                {
                    IsVisible = true;
                }
            }
        }

        #endregion

        #region Methods

        private void AttachToChartsController()
        {
            // The view model that FindOrAddHost returns is discarded; only the cache entry matters
            // here.
            _chartsController.HostAdded
                .Subscribe(h => FindOrAddHost(h))
                .DisposeWith(this);

            _chartsController.HostRemoved
                .Subscribe(RemoveHost)
                .DisposeWith(this);

            _chartsController.ChartEnabled
                .Subscribe(ShowSeries)
                .DisposeWith(this);

            _chartsController.ChartDisabled
                .Subscribe(RemoveSeries)
                .DisposeWith(this);

            // When the control becomes visible ensure all hosts are present
            // and display all series
            this.WhenAnyValue(x => x.IsVisible)
                .Skip(1)
                .Subscribe(async visible =>
                {
                    // Skip(1) above ignores the value WhenAnyValue emits on subscription, so this
                    // runs only on real visibility changes. IsLoading is true for the rebuild or
                    // clear and is reset on dispose, even if the work throws.
                    using (DisposableAction.Create(() => IsLoading = true, () => IsLoading = false))
                    {
                        if (visible)
                        {
                            await Task.Run(() =>
                            {
                                // Hosts are added first; ShowSeries would also create a missing
                                // host through FindOrAddHost.
                                foreach (var host in _chartsController.Hosts)
                                {
                                    FindOrAddHost(host);
                                }
                                foreach (var identifier in _chartsController.Charts)
                                {
                                    ShowSeries(identifier);
                                }
                            }).ConfigureAwait(false);
                        }
                        else
                        {
                            // Remove all hosts or this can cause problems when closed
                            // Let the DisableChart event and subsequent RemoveHost event
                            // clean up the rest
                            await Task.Run(ClearHosts).ConfigureAwait(false);
                        }
                    }
                });

            // Execute returns a cold observable, so Subscribe is what actually runs each chart's
            // reset. The loop uses a snapshot of Charts.
            _chartsController.ClearOccured += (s, e) =>
            {
                foreach (var viewModel in Charts.ToList())
                {
                    viewModel.ResetChartCommand.Execute().Subscribe();
                }
            };
        }

        private void ClearHosts() => _chartHostSource.Clear();

        /// <summary>
        /// Finds the pairing that owns the view model; an unknown view model does nothing. Removing
        /// the pairing triggers the removal pipeline, which disables the series and disposes the
        /// view model.
        /// </summary>
        private Task CloseChart(StripChartViewModel vm)
        {
            var pairing = _chartHostSource.Items.FirstOrDefault(p => vm == p.StripChartViewModel);

            if (pairing == null)
            {
                return Task.CompletedTask;
            }

            _chartHostSource.Remove(pairing);

            return Task.CompletedTask;
        }

        private void CreateCommands()
        {
            AddResultCommand = ReactiveCommand.CreateFromTask<object>(async r => 
            {
                // The parameter may be a ChartRequest or a ResultValueIdentifier. For any other
                // type, the cast yields null and the first call does nothing.
                await AddResult(r as ChartRequest).ConfigureAwait(false);
                if (r is ResultValueIdentifier identifier)
                {
                    await AddResult(identifier).ConfigureAwait(false);
                }
            }, outputScheduler: Rx.Schedulers.UI).DisposeWith(this);

            CloseChartCommand = ReactiveCommand.CreateFromTask<object>(async r =>
            {
                if(!(r is StripChartViewModel vm)) return;

                await CloseChart(vm).ConfigureAwait(false);
            }, outputScheduler: Rx.Schedulers.UI).DisposeWith(this);

            // Resets run one after another, each awaited before the next starts.
            ResetChartsCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                foreach (var viewModel in Charts.ToList())
                {
                    await viewModel.ResetChartCommand.Execute();
                }
            }, outputScheduler: Rx.Schedulers.UI).DisposeWith(this);
        }

        /// <summary>
        /// Returns the host's existing view model, or creates and caches a new one. Lookup and
        /// insert happen inside one Edit, so they form a single changeset.
        /// </summary>
        private StripChartViewModel FindOrAddHost(ChartHost host)
        {
            StripChartViewModel viewModel = null;
            _chartHostSource.Edit(s =>
            {
                var pairing = s.Lookup(host).ValueOr(() =>
                {
                    var p = new ChartHostPairing(host, CreateChartViewModel());
                    s.AddOrUpdate(p);
                    return p;
                });
                viewModel = pairing.StripChartViewModel;
            });
            return viewModel;
        }

        /// <summary>
        /// Factory hook, so subclasses can supply a different view model type.
        /// </summary>
        protected virtual StripChartViewModel CreateChartViewModel() => new StripChartViewModel(ResultsProvider, PersisterSelector, ChartDataBuilder);

        private void RemoveHost(ChartHost host) => _chartHostSource.Remove(host);

        private void RemoveSeries(ChartIdentifier id)
        {
            var stripChartViewModel = FindOrAddHost(id.Host);
            stripChartViewModel?.RemoveSeries(id);
        }

        /// <summary>
        /// Makes sure the host has a view model before adding the series, so a ChartEnabled event
        /// for an unseen host creates that host's chart.
        /// </summary>
        private void ShowSeries(ChartIdentifier id)
        {
            var stripChartViewModel = FindOrAddHost(id.Host);
            stripChartViewModel.AddSeries(id);
        }

        #endregion
    }
}
