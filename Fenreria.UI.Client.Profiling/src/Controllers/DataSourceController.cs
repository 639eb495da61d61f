/*
 * Tracks which data source the client is connected to and turns callbacks from several support
 * servers into observables. The constructor registers router objects with the data source server,
 * the start/stop server and the finder. It maps router notifications onto selecting, failed and
 * selected streams, which read the shared _selectingDataSource or the connection's current info
 * rather than any notification payload. ConnectToDataSource sets _selectingDataSource around its
 * selection request so those streams can report it. Each selected or disconnect notification
 * re-hooks a raw-source router that drives the online flag, and enumerated source lists are copied
 * and replayed to subscribers.
 */
using EvsaLix.Extensions;
using SimpleInjector;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Remoting;

namespace Fenreria.UI.Client.Controllers
{
    public sealed class DataSourceController : DisposableBase, IDataSourceController
    {
        #region Fields

        /// <summary>
        /// A ReplaySubject with no buffer limit replays every list pushed so far to a late
        /// subscriber, not only the latest one.
        /// </summary>
        private readonly ReplaySubject<IReadOnlyList<IDSInfo>> _availableDataSourcesObservable;
        private readonly IDataSourceFinder _dataSourceFinder;
        /// <summary>
        /// Pushed by ConnectToDataSource when null is selected, so DataSourceSelected also fires on
        /// a disconnect.
        /// </summary>
        private readonly Subject<Unit> _disconnectSubject;
        /// <summary>
        /// Starts false and is forced back to false whenever the raw router is removed or cannot be
        /// hooked up.
        /// </summary>
        private readonly BehaviorSubject<bool> _onlineObservable;
        private readonly ISourceSelectConnect _sourceSelectConnect;
        private readonly ISourceStartStop _sourceStartStop;
        private readonly ISupportServerChange _supportServerChange;
        private readonly ITrunkFactory _trunkFactory;
        private List<IDSInfo> _availableDataSources;
        private DataSourceChangeRouter _dataSourceChangeRouter;
        private RawDataSourceRouter _rawRouter;
        /// <summary>
        /// Non-null only while ConnectToDataSource is running; it is cleared in that method's
        /// finally block and whenever a selected or failed notification arrives.
        /// </summary>
        private IDSInfo _selectingDataSource;
        private SourceStartStopChangeRouter _startStopChangeRouter;

        #endregion Fields

        #region Constructors

        public DataSourceController(IDataSourceFinder dataSourceFinder, ISourceSelectConnect sourceSelectConnect, ISourceStartStop sourceStartStop, ITrunkFactory trunkFactory)
        {
            if (trunkFactory == null) throw new ArgumentNullException(nameof(trunkFactory));

            _availableDataSourcesObservable = new ReplaySubject<IReadOnlyList<IDSInfo>>().DisposeWith(this);
            _onlineObservable = new BehaviorSubject<bool>(false).DisposeWith(this);
            _disconnectSubject = new Subject<Unit>().DisposeWith(this);

            this._dataSourceFinder = dataSourceFinder ?? throw new ArgumentNullException(nameof(dataSourceFinder));
            this._sourceSelectConnect = sourceSelectConnect ?? throw new ArgumentNullException(nameof(sourceSelectConnect));
            _supportServerChange = trunkFactory.GetSupportServer(CoreLogicType.DataSource);
            _dataSourceChangeRouter = new DataSourceChangeRouter();
            this._sourceStartStop = sourceStartStop ?? throw new ArgumentNullException(nameof(sourceStartStop));
            _trunkFactory = trunkFactory;

            // Notifications: 1. Data Source Selecting
            var selectingSubscription = _dataSourceChangeRouter.ObserveSelecting();

            // The notification value is ignored and _selectingDataSource is reported instead, so a
            // notification raised outside a ConnectToDataSource call yields null.
            DataSourceSelecting = selectingSubscription.Select(_ =>
             {
                 return _selectingDataSource;
             });

            // 2. Data Source Selection Fail
            var failedSubscription = _dataSourceChangeRouter.ObserveSelectFailed();

            DataSourceSelectionFail = failedSubscription.Select(_ =>
            {
                return _selectingDataSource;
            });

            // 3. Data Source Selected
            var selectSubscription = _dataSourceChangeRouter.ObserveSelected().Where(_ => _sourceSelectConnect.RawDataSourceTrunk != null)
                                        .Merge(_disconnectSubject.Select(_ => (IDSInfo)null));

            // For both triggers, the value is read from the connection's DataSourceInfo at the
            // moment of notification.
            DataSourceSelected = selectSubscription.Select(_ =>
            {
                return sourceSelectConnect.DataSourceInfo;
            });

            // Notification handling
            Observable.Merge(DataSourceSelected, DataSourceSelectionFail).Subscribe(_ => { _selectingDataSource = null; }).DisposeWith(this);

            // Rebuilds the raw router on every selected or disconnect notification, so the online
            // flag follows the new source.
            DataSourceSelected.Subscribe(_ =>
            {
                HookUpRawRouter();
            });

            // Attach router to support server change
            _supportServerChange.AddCallback(_dataSourceChangeRouter);
            Disposable.Create(() => _supportServerChange.RemoveCallback(_dataSourceChangeRouter));

            _startStopChangeRouter = new SourceStartStopChangeRouter();

            var statusSubscription = _startStopChangeRouter.ObserveStatusChange();
            CurrentDataSourceStatusChange = statusSubscription;

            var errorSubscription = _startStopChangeRouter.ObserveError();
            CurrentDataSourceError = errorSubscription;

            _sourceStartStop.AddCallback(_startStopChangeRouter);
            _sourceStartStop.EventRefresh(_startStopChangeRouter);
            Disposable.Create(() => _sourceStartStop.RemoveCallback(_startStopChangeRouter));

            Disposable.Create(RemoveRawRouter).DisposeWith(this);

            // Setup DataSourceFinder change
            var finderRouter = new DataSourceFinderChangeRouter();
            // The handler is attached before the router is registered and refreshed, so an
            // enumeration reported during either call still reaches SetAvailableDataSources.
            finderRouter.DataSourcesEnumerated += WhenDataSourcesAreEnumerated;
            dataSourceFinder.AddCallback(finderRouter);
            dataSourceFinder.EventRefresh(finderRouter);
            Disposable.Create(() => dataSourceFinder.RemoveCallbackSafe(finderRouter)).DisposeWith(this);

            // Handle raw data source
            HookUpRawRouter();
        }

        #endregion Constructors

        #region Events & Delegates

        /// <summary>
        /// The sender is ignored, and the finder's most recent list is read directly.
        /// </summary>
        private void WhenDataSourcesAreEnumerated(object sender)
        {
            SetAvailableDataSources(_dataSourceFinder.LastEnumeratedDataSources);
        }

        #endregion Events & Delegates

        #region Properties

        public IDSInfo CurrentDataSource
        {
            get { return _sourceSelectConnect.DataSourceInfo; }
        }

        public IObservable<IDSInfo> DataSourceSelectionFail { get; }

        public IObservable<IDSInfo> DataSourceSelected { get; }

        public IObservable<IDSInfo> DataSourceSelecting { get; }

        public IReadOnlyList<IDSInfo> AvailableDataSources
        {
            get { return _availableDataSources; }
        }

        public ICoreLogicTrunk RawDataSourceTrunk
        {
            get { return _sourceSelectConnect.RawDataSourceTrunk; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The list is not read here; subscribers receive it when the finder router raises
        /// DataSourcesEnumerated.
        /// </summary>
        public void RefreshDataSources()
        {
            _dataSourceFinder.EnumerateDataSources();
        }

        #endregion Methods

        #region IDataSourceController Implementation

        #region Properties

        public IObservable<IReadOnlyList<IDSInfo>> AvailableDataSourcesChange
        {
            get { return _availableDataSourcesObservable; }
        }

        public DataSourceStatus CurrentDataSourceStatus
        {
            get { return _sourceStartStop.Status; }
        }

        public Boolean CurrentDataSourceOnline
        {
            get
            {
                IRawDataSource rawSource;
                // Returns false when there is no trunk or the trunk does not expose the raw source
                // interface, which is looked up by the enum member's name string.
                if (RawDataSourceTrunk == null || !RawDataSourceTrunk.TryGetInterface(RawDataSourceInterfaces.IRawDataSource.ToString(), out rawSource))
                    return false;
                else
                    return rawSource.IsOnline;
            }
        }

        public IObservable<Boolean> CurrentDataSourceOnlineChange { get { return _onlineObservable; } }

        public IObservable<Exception> CurrentDataSourceError { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Passing null disconnects. Selecting the current source again is a no-op, as decided by
        /// Equals: connecting to A while A is current returns without any notification, while
        /// connecting to null always goes through.
        /// </summary>
        public void ConnectToDataSource(IDSInfo dataSource)
        {
            if (dataSource != null && dataSource.Equals(CurrentDataSource))
                return; // Already Connected!

            try
            {
                // This must be set before SelectDataSource so that selecting or failed
                // notifications raised during the call can report it.
                _selectingDataSource = dataSource;
                _sourceSelectConnect.SelectDataSource(dataSource);

                if (dataSource == null)
                    _disconnectSubject.OnNext(Unit.Default);
            }
            catch (Exception)
            {
                // If this reset also throws, its exception replaces the original one.
                _sourceSelectConnect.SelectDataSource(null);
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the pending selection never outlives the
                // call.
                _selectingDataSource = null;
            }
        }

        /// <summary>
        /// Starting capture requires a connection and throws without one, whereas DisableCapture
        /// simply returns.
        /// </summary>
        public void EnableCapture()
        {
            if (CurrentDataSource == null)
                throw new InvalidOperationException("There is currently no connection to a data source.");
            _sourceStartStop.Start();
        }

        public IObservable<DataSourceStatus> CurrentDataSourceStatusChange { get; }

        public void DisableCapture()
        {
            if (CurrentDataSource == null)
                return;
            _sourceStartStop.Stop();
        }

        #endregion Methods

        #endregion IDataSourceController Implementation

        /// <summary>
        /// Unregisters each router once; nulling the fields makes a repeated call skip that work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_dataSourceChangeRouter != null)
            {
                _supportServerChange.RemoveCallback(_dataSourceChangeRouter);
                _dataSourceChangeRouter = null;
            }
            if (_startStopChangeRouter != null)
            {
                _sourceStartStop.RemoveCallback(_startStopChangeRouter);
                _startStopChangeRouter = null;
            }
        }

        #region Raw Data Source

        /// <summary>
        /// The previous router is always removed first, so at most one raw router is registered.
        /// When a source exists but the raw support server or interface is missing, the method
        /// reports offline. Otherwise it subscribes to online changes, publishes the current state,
        /// and only then registers the router.
        /// </summary>
        private void HookUpRawRouter()
        {
            RemoveRawRouter();
            if (CurrentDataSource == null || RawDataSourceTrunk == null) return;

            // Hookup raw data source
            var rawSrcServerChange = _trunkFactory.GetSupportServer(CoreLogicType.RawDataSource);
            if (rawSrcServerChange == null || !RawDataSourceTrunk.TryGetInterface(RawDataSourceInterfaces.IRawDataSource.ToString(), out IRawDataSource rawSource))
            {
                _onlineObservable.OnNext(false);
                return;
            }
            _rawRouter = new RawDataSourceRouter(nameof(DataSourceController));
            _rawRouter.ObserveOnline(rawSource).Subscribe(online => _onlineObservable.OnNext(online));
            // Publishes the source's present online state immediately instead of waiting for the
            // first callback.
            _onlineObservable.OnNext(rawSource.IsOnline);
            rawSrcServerChange.AddCallback(_rawRouter);
        }

        /// <summary>
        /// Activation, socket and remoting failures during unregistration are swallowed, while
        /// other exceptions propagate. In every case the finally block clears the router and
        /// reports offline.
        /// </summary>
        private void RemoveRawRouter()
        {
            if (_rawRouter != null)
            {
                try
                {
                    var rawSrcServerChange = _trunkFactory.GetSupportServer(CoreLogicType.RawDataSource);
                    rawSrcServerChange?.RemoveCallbackSafe(_rawRouter);
                }
                catch (ActivationException) { }
                catch (SocketException) { }
                catch (RemotingException) { }
                finally
                {
                    _rawRouter = null;
                    _onlineObservable.OnNext(false);
                }
            }
        }

        #endregion Raw Data Source

        #region Data Source Selection

        /// <summary>
        /// A null input becomes an empty list. The input is copied into a new List, and that same
        /// instance is both stored for AvailableDataSources and pushed to subscribers.
        /// </summary>
        private void SetAvailableDataSources(IEnumerable<IDSInfo> dsInfo)
        {
            _availableDataSources = dsInfo == null ? new List<IDSInfo>() : new List<IDSInfo>(dsInfo);
            _availableDataSourcesObservable.OnNext(_availableDataSources);
        }

        #endregion Data Source Selection
    }
}
