/*
 * Tracks the power meter that belongs to the currently selected data source and republishes its
 * state through properties and observables. When a data source with a raw trunk is selected, the
 * constructor's subscription calls AttachToDataSource, which finds the enumerator and
 * select/connect interfaces under the power meter trunk. It then registers change routers as
 * callbacks and asks each for an immediate refresh, so current values arrive at once. Meter
 * changes go through UpdatePowerMeter, which also hooks wavelength and range callbacks on that
 * meter's config. Selecting another source, or disposing, calls DetachFromDataSource, which
 * removes every callback and pushes empty or null values.
 */
using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PowerMeter;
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
using IChannelInfo = Fenreria.Interfaces.PowerMeter.IChannelInfo;

namespace Fenreria.UI.Client.Controllers
{
    public sealed class PowerMeterController : DisposableBase, IPowerMeterController
    {
        /// <summary>
        /// Each Update method sets the matching property before emitting, so a subscriber that
        /// reads the property sees the value it was just sent.
        /// </summary>
        private readonly Subject<IReadOnlyList<IPMInfo>> _availableMetersObservable;
        private readonly Subject<IPMInfo> _selectedObservable;
        private readonly Subject<IPMInfo> _selectingObservable;
        private readonly Subject<IChannelInfo> _channelSelectedObservable;
        private readonly Subject<string> _wavelengthObservable;
        private readonly Subject<string> _rangeObservable;

        /// <summary>
        /// Both stay null while detached or when either interface is missing, which makes
        /// RefreshPowerMeters a no-op and PowerMeterTrunk return null.
        /// </summary>
        private IPowerMeterEnumerator2 _enumerator;
        /// <summary>
        /// Holds the callback removals registered during attach, plus the current meter's config
        /// removal, so a single Dispose unhooks them all.
        /// </summary>
        private CompositeDisposable _routerSubscriptions;
        private IPowerMeterSelectConnect _selectConnect;
        private IDisposable _configSubscription;

        /// <summary>
        /// Kept so UpdatePowerMeter can find the config of the newly chosen meter under the same
        /// power meter trunk.
        /// </summary>
        private ICoreLogicTrunk RawDSTrunk { get; set; }

        public PowerMeterController(IDataSourceController dataSourceController)
        {
            _availableMetersObservable = new Subject<IReadOnlyList<IPMInfo>>().DisposeWith(this);
            _selectedObservable = new Subject<IPMInfo>().DisposeWith(this);
            _selectingObservable = new Subject<IPMInfo>().DisposeWith(this);
            _channelSelectedObservable = new Subject<IChannelInfo>().DisposeWith(this);
            _wavelengthObservable = new Subject<string>().DisposeWith(this);
            _rangeObservable = new Subject<string>().DisposeWith(this);

            // StartWith attaches a source that is already selected when the controller is built.
            // The emitted value is ignored and RawDataSourceTrunk is re-read each time, and null
            // trunks are skipped.
            dataSourceController.DataSourceSelected
                .StartWith(dataSourceController.CurrentDataSource)
                .Select(_ => dataSourceController.RawDataSourceTrunk)
                .Where(t => t != null)
                .Subscribe(AttachToDataSource).DisposeWith(this);
            // Detaching on the selecting event removes the old source's callbacks before the new
            // source is attached.
            dataSourceController.DataSourceSelecting.Subscribe(_ => DetachFromDataSource()).DisposeWith(this);
        }

        public IReadOnlyList<IPMInfo> AvailablePowerMeters { get; private set; }

        public IObservable<IReadOnlyList<IPMInfo>> AvailablePowerMetersChange => _availableMetersObservable;
        public IPMInfo CurrentPowerMeter { get; private set; }

        public IObservable<IPMInfo> PowerMeterSelected => _selectedObservable;
        public IObservable<IPMInfo> PowerMeterSelecting => _selectingObservable;

        public IObservable<string> WavelengthChanged => _wavelengthObservable;
        public IObservable<string> RangeChanged => _rangeObservable;

        public IChannelInfo CurrentChannel { get; private set; }

        public IObservable<IChannelInfo> ChannelSelected => _channelSelectedObservable;

        public void RefreshPowerMeters()
        {
            // Results are not returned here; they arrive later through the enumerator router
            // registered in AttachToDataSource.
            _enumerator?.EnumeratePowerMeters();
        }

        public ICoreLogicTrunk PowerMeterTrunk
        {
            get
            {
                // Socket and remoting failures while reading the remote trunk are swallowed and
                // reported as null.
                try
                {
                    return _selectConnect?.PowerMeterCoreLogicTrunk;
                }
                catch (SocketException)
                {
                }
                catch (RemotingException)
                {
                }

                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs before base.Dispose, so the final empty list and null values are emitted
                // before the base class cleanup.
                DetachFromDataSource();
            }
            base.Dispose(disposing);
        }

        private void AttachToDataSource(ICoreLogicTrunk rawDataSourceTrunk)
        {
            // Clearing first removes any earlier callbacks, so observers see a reset state before
            // the new source's values.
            DetachFromDataSource();
            RawDSTrunk = rawDataSourceTrunk;
            // Without a power meter interface the controller stays detached, but RawDSTrunk keeps
            // the new trunk.
            var powerMeter = rawDataSourceTrunk.GetInterface<ICoreLogicTrunk>(PowerMeterInterfaces.PowerMeter.ToString());
            if (powerMeter == null)
            {
                return;
            }

            _enumerator = powerMeter.GetInterface<IPowerMeterEnumerator2>(PowerMeterInterfaces.PowerMeterEnumerator.ToString());
            _selectConnect = powerMeter.GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString());
            if (_enumerator == null || _selectConnect == null)
            {
                _enumerator = null;
                _selectConnect = null;
                return;
            }

            // Each router follows the same order: subscribe, add the callback, register its
            // removal, then EventRefresh to push the current state. Because the removal is
            // registered straight after AddCallback, a later failure still unhooks it.
            _routerSubscriptions = new CompositeDisposable();
            try
            {
                var powerMeterChange = new PowerMeterChangeRouter();
                powerMeterChange.ObserveChanged().Subscribe(UpdatePowerMeter);
                _selectConnect.AddCallback(powerMeterChange);

                Disposable.Create(() => _selectConnect.RemoveCallbackSafe(powerMeterChange)).DisposeWith(_routerSubscriptions);
                _selectConnect.EventRefresh(powerMeterChange);

                var powerChannelChange = new PowerMeterChannelChangeRouter();
                powerChannelChange.ObserveChannelChange().Subscribe(UpdateChannel);
                _selectConnect.AddCallback(powerChannelChange);

                Disposable.Create(() => _selectConnect.RemoveCallbackSafe(powerChannelChange)).DisposeWith(_routerSubscriptions);
                _selectConnect.EventRefresh(powerChannelChange);


                var enumeratorChange = new PowerMeterEnumeratorChangeRouter();
                // A null enumeration becomes an empty list, so AvailablePowerMeters is not set to
                // null on this path.
                enumeratorChange.ObservePowerMetersEnumerated().Subscribe(meters => UpdateAvailable(meters ?? new List<IPMInfo>()));
                _enumerator.AddCallback(enumeratorChange);

                Disposable.Create(() => _enumerator.RemoveCallbackSafe(enumeratorChange)).DisposeWith(_routerSubscriptions);
                _enumerator.EventRefresh(enumeratorChange);
            }
            catch
            {
                // Any failure undoes the partial attach, removing callbacks already added. The
                // exception is not rethrown.
                DetachFromDataSource();
            }
        }

        private void DetachFromDataSource()
        {
            _routerSubscriptions?.Dispose();
            _routerSubscriptions = null;
            _enumerator = null;
            _selectConnect = null;
            // RawDSTrunk is cleared before UpdatePowerMeter(null), whose null branch returns
            // before it would use the trunk.
            UpdateAvailable(new List<IPMInfo>());
            UpdateChannel(null);
            RawDSTrunk = null;
            UpdatePowerMeter(null);
        }

        private void UpdateAvailable(IReadOnlyList<IPMInfo> available)
        {
            AvailablePowerMeters = available;
            _availableMetersObservable.OnNext(available);
        }

        private void UpdateChannel(IChannelInfo channel)
        {
            CurrentChannel = channel;
            _channelSelectedObservable.OnNext(channel);
        }

        private void UpdatePowerMeter(IPMInfo meter)
        {
            // Drops the previous meter's wavelength and range callback before switching meters.
            _configSubscription?.Dispose();
            _configSubscription = null;
            CurrentPowerMeter = meter;
            // Emitted before the config lookup, so subscribers see the new meter before its
            // wavelength or range events.
            _selectedObservable.OnNext(meter);
            if (meter == null)
            {
                UpdateChannel(null);
                return;
            }


            // The lookup path is the power meter trunk, then the child named by meter.FileName,
            // then its Config interface. If any step yields nothing, no wavelength or range
            // subscription is made.
            var pmWrapper = RawDSTrunk.GetInterface<ICoreLogicTrunk>(PowerMeterInterfaces.PowerMeter.ToString());
            pmWrapper = pmWrapper.GetInterfaceX(meter.FileName) as ICoreLogicTrunk;
            var pmConfig = pmWrapper?.GetInterfaceX(PowerMeterInterfaces.Config.ToString()) as ISupportServerChange;
            if (pmConfig != null)
            {
                var powerMeterChange = new PowerMeterChangeRouter();
                powerMeterChange.ObserveWavelengthChange().Subscribe(s => _wavelengthObservable.OnNext(s));
                powerMeterChange.ObserveRangeChange().Subscribe(s => _rangeObservable.OnNext(s));
                pmConfig.AddCallback(powerMeterChange);
                // The removal is stored both here and in _routerSubscriptions, so either a meter
                // change or a detach unhooks it.
                _configSubscription = Disposable.Create(() => pmConfig.RemoveCallbackSafe(powerMeterChange)).DisposeWith(_routerSubscriptions);
                pmConfig.EventRefresh(powerMeterChange);
            }
        }
    }
}
