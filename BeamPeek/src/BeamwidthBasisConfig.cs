/*
 * Keeps the beamwidth basis in the result engine's programmable settings in step with the
 * connected device, and exposes it as a setting that listeners can watch. Reads come from the
 * settings manager; writes go to the device first and then to the settings. Run status decides
 * whether the basis may be changed, and a newly connected device pushes its own basis into the
 * settings. Change notices reach IBeamwidthBasisChange callbacks through the settings manager's
 * router, not from the setters.
 */
using System;
using System.Collections.Generic;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Hardware;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Interfaces.ResultEngine;
using BeamPeekCommon.Routers;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek
{
    public class BeamwidthBasisConfig : IBeamwidthBasisConfig, ISupportServerChange
    {
        private readonly IBPDevice _device;
        /// <summary>
        /// Resolved lazily through Manager, which also subscribes to the manager's changes on first
        /// use.
        /// </summary>
        private IManageProgrammableSettings _manager;
        private readonly ISupportGetInterfaceX _resultEngine;
        private const double DEFAULT_PERCENT_PEAK_CLIP = 0.135;
        private readonly IBeamPeekRunManager _runManager;
        private bool _configurationIsAvailable;
        private IBeamPeekConnector _bpConnector;
        private readonly ServerChangeCollection<IBeamwidthBasisChange> _callbacks = new();

        public BeamwidthBasisConfig( ISupportGetInterfaceX bpTrunk )
        {
            if (bpTrunk == null)
                throw new ArgumentNullException(nameof(bpTrunk));
             var hardwareTrunk = (bpTrunk.GetInterfaceX("HARDWARE_TRUNK") as ISupportGetInterfaceX) ??
                            throw new InvalidOperationException("Select connect was unable to get the hardware trunk");
            _resultEngine =
                (bpTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX) ?? 
                throw new InvalidOperationException("Select connect was unable to get RESULT_ENGINE");
            _device =
                (hardwareTrunk.GetInterfaceX("DEVICE") as IBPDevice) ??
                throw new InvalidOperationException("Select connect was unable to get DEVICE interface");
            var datasourceTrunk = (bpTrunk.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX) ?? 
                                  throw new InvalidOperationException("Select connect was unable to get DATASOURCE_TRUNK");
            _bpConnector =
                (datasourceTrunk.GetInterfaceX("CONNECTOR") as IBeamPeekConnector) ??
                throw new InvalidOperationException("Select connect was unable to get CONNECTOR interface");
            var resultEngine = (bpTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX) ??
                               throw new InvalidOperationException("WavelengthConfig can't locate result engine");
            
            var runRouter = new BeamPeekRunManagerRouter();
            runRouter.RunStatusChange += OnRunStatusChange;
             _runManager = resultEngine.GetInterfaceX("RUN_MANAGER") as IBeamPeekRunManager ??
                           throw new InvalidOperationException("WavelengthConfig can't locate IBeamPeekRunManager");
            if (!_runManager.AddCallback(runRouter))
                throw new InvalidOperationException("Couldn't add callback to BeamPeekRunManagerRouter");
            // No listener can be registered yet, so this sends no notice; since no refresh is
            // requested from the run manager, the flag stays true until it next reports a status.
            ConfigurationIsAvailable = true;

            var deviceRouter = new ConnectedDeviceChangeRouter();
            deviceRouter.ConnectedDeviceChanged += OnConnectedDeviceChange;

            if (!_bpConnector.AddCallback(deviceRouter))
            {
                 throw new InvalidOperationException("Couldn't add callback to IBeamPeekConnector");
            }
            // Refreshing right away applies the basis of an already connected device during
            // construction.
            _bpConnector.EventRefresh(deviceRouter);
        }

        /// <summary>
        /// A new list is built on each read; these three are the choices offered, in this order.
        /// </summary>
        public IReadOnlyList<BeamWidthBasisType> AvailableBeamWidthBasis => new List<BeamWidthBasisType> { BeamWidthBasisType.D4Sigma, BeamWidthBasisType.PercentOfPeak, BeamWidthBasisType.SmallestSlit } ;

        /// <summary>
        /// Changes are allowed in every run state except Busy.
        /// </summary>
        private void OnRunStatusChange(object sender)
        {
            var runManager = sender as IBeamPeekRunManager;
            if (runManager == null)
                throw new InvalidOperationException("Sender was supposed to be IBeamPeekRunManager");
            ConfigurationIsAvailable = runManager.Status != RunStatus.Busy;
        }

        private void OnConnectedDeviceChange(object sender)
        {
            var bpConnector = sender as IBeamPeekConnector;
            if (bpConnector == null)
                throw new InvalidOperationException("Sender was supposed to be IBeamPeekConnector");
            // A disconnect leaves the stored basis untouched.
            if (bpConnector.ConnectedDevice == null) return;
            // The device's basis takes over the settings. An Undefined device basis is stored as
            // D4Sigma.
            ProgrammableSettingsBasis = _device.BeamwidthBasis != BeamWidthBasisType.Undefined ? _device.BeamwidthBasis : BeamWidthBasisType.D4Sigma;
        }

        /// <summary>
        /// Reads come from the settings. A set is ignored while configuration is unavailable;
        /// otherwise the device is updated before the settings, so the device already holds the new
        /// value when the settings are written.
        /// </summary>
        public BeamWidthBasisType BeamwidthBasis {
            get => ProgrammableSettingsBasis;
            set
            {
                if (!ConfigurationIsAvailable) return;
                DeviceBasis = value;
                ProgrammableSettingsBasis = value;
            }
        }

        public bool ConfigurationIsAvailable
        {
            get { 
                return _configurationIsAvailable;}
            // Listeners are notified only on a real change.
            set
            {
                if (_configurationIsAvailable == value)
                {
                    return;
                }
                _configurationIsAvailable = value;
                _callbacks.CallAll(f => f.ConfigurationAvailableChanged(this));
            }
        }

        #region callbacks

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IBeamwidthBasisChange);
        }
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IBeamwidthBasisChange);
        }
        /// <summary>
        /// Listeners of another type are ignored here rather than rejected.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IBeamwidthBasisChange refreshable)
            {
                refreshable.BeamwidthBasisChanged(this);
                refreshable.ConfigurationAvailableChanged(this);
            }
        }

        /// <summary>
        /// The first access fetches the manager and subscribes to its basis changes; later accesses
        /// return the cached instance, so the subscription is made once.
        /// </summary>
        private IManageProgrammableSettings Manager {
            get {
                if (_manager != null) return _manager;

                _manager = _resultEngine.GetInterfaceX(Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces.ProgrammableSettings.ToString()) as IManageProgrammableSettings;
                var router = new ProgrammableCalculationChangeRouter();
                router.BeamWidthBasisSettingsChange += OnBeamWidthBasisSettingsChange;
                if (!_manager.AddCallback(router))
                    throw new InvalidOperationException("BeamwidthBasisConfig failed to add callback toIManageProgrammableSettings");
                return _manager ?? throw new InvalidOperationException(nameof(BeamwidthBasisConfig));
            }
        }

        /// <summary>
        /// Every basis change in the settings, whoever made it, reaches listeners as
        /// BeamwidthBasisChanged.
        /// </summary>
        private void OnBeamWidthBasisSettingsChange(object sender)
        {
            _callbacks.CallAll(f => f.BeamwidthBasisChanged(this));
        }

        #endregion
        
        /// <summary>
        /// Write-only: nothing is written without a connected device, and the device is written
        /// only when its basis differs from the value.
        /// </summary>
        private BeamWidthBasisType DeviceBasis
        {
            set {
                if (_bpConnector.ConnectedDevice == null) return;
                if (_device.BeamwidthBasis != value)
                {
                    _device.BeamwidthBasis = value;
                }
            }
        }
        
        /// <summary>
        /// If the entry is missing, D4Sigma is stored first and the read is repeated once, so a stored
        /// entry always backs the result.
        /// </summary>
        private BeamWidthBasisType ProgrammableSettingsBasis { 
            // The recursion ends because the second read finds the entry just added; a stored
            // entry is cast straight to the enum type.
            get {
                var settings = Manager.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString());
                if ((settings == null) || !settings.ContainsKey(BeamWidthBasisSettings.Basis.ToString()))
                {
                    Manager.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(), new PersistentStateDictionary{{BeamWidthBasisSettings.Basis.ToString(), BeamWidthBasisType.D4Sigma }});
                    return ProgrammableSettingsBasis;
                }
                return (BeamWidthBasisType)settings[BeamWidthBasisSettings.Basis.ToString()]; 
            }
            // Comparing with the current basis first skips the write when nothing changes, and
            // that read also resolves Manager, which is why the _manager field can be used
            // directly below.
            set
            {
                if (value == ProgrammableSettingsBasis) return;
                // Only the Basis entry is written, as a new dictionary under the BeamWidthBasis
                // calculation name.
                Manager.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(), new PersistentStateDictionary{ {BeamWidthBasisSettings.Basis.ToString(), value }});
                
                // Choosing PercentOfPeak also resets the percent-peak clip to 0.135 on
                // every switch to that basis.
                if(value == BeamWidthBasisType.PercentOfPeak)
                    _manager.AddSettings(ProgrammableCalculationNames.PercentPeak.ToString(), new PersistentStateDictionary { { PercentPeakSettings.ClipPercent.ToString(), DEFAULT_PERCENT_PEAK_CLIP } });
                
            }
        }
    }
}
