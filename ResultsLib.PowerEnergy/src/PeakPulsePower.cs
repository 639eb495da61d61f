using System;
using System.Linq;

using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;


namespace ResultsLib.PowerEnergy
{
    /// <summary>
    /// Calculates PPP from total and pulse width monitor.
    /// </summary>
    [DisallowedApplications(new[]
    {
        ApplicationTypes.IR,
        ApplicationTypes.Medical,
        ApplicationTypes.Industrial,
    })]
    public class PeakPulsePower : Calculation, IProgrammableCalculation, IPersistent
    {
        /// <summary>
        /// The result representing the PPP based on the power settings etc.
        /// </summary>
        private IResult _peakPulsePwr;

        /// <summary>
        /// The total deposited energy (or power) result.
        /// </summary>
        private IResult _total;

        #region Settings state machine

        /// <summary>
        /// The change router for the X-server that owns this result.
        /// It will handle the callback from the server.
        /// </summary>
        ProgrammableCalculationChangeRouter _settingsChangeRouter;

        /// <summary>
        /// The change router for the Power/Energy monitor
        /// </summary>
        EnergyMonitorChangeRouter _eMonitorChangeRouter;

        /// <summary>
        /// The reference to the X-server that implements the result engine settings.
        /// In this case, that would be the comp-root.
        /// </summary>
        private IManageProgrammableSettings _settingsManager;

        /// <summary>
        /// Pulse width in seconds
        /// </summary>
        private double _pulseWidth;

        /// <summary>
        /// Flag indicating whether total is energy (FoM) or power (det. array)
        /// </summary>
        private bool _energy;

        /// <summary>
        /// Calibration multiplier for the measured total.
        /// </summary>
        private double _multiplier;

        #endregion

        /// <summary>
        /// Instantiates a peak pulse power.
        /// </summary>
        public PeakPulsePower()
        {
            _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
            _eMonitorChangeRouter = new EnergyMonitorChangeRouter();

            Name = ProgrammableCalculationNames.PeakPulsePower.ToString();
            DefaultGroup = "powerEnergy";

            this._peakPulsePwr = AddResult("peakPulsePower", ResultType.PeakPower);
            _peakPulsePwr.ISO = true;
            _peakPulsePwr.ISOReference = "11145 3.46";
            _peakPulsePwr.Group = DefaultGroup;

            _settingsChangeRouter.PulseWidthSettingsChange +=
                new Void_Object(PulseWidthSettingsChange);

            _eMonitorChangeRouter.PowerEnergyChange +=
                new Void_Object(PowerEnergyChange);
            _eMonitorChangeRouter.StateChange +=
                new Void_Object(_energyMonitorChangeRouter_StateChange);
        }

        private void _energyMonitorChangeRouter_StateChange(System.Object sender)
        {
            var monitor = sender as IEnergyMonitor;
            if (monitor == null)
            {
                throw new InvalidOperationException("Expecting an IEnergyMonitor here");
            }
            _multiplier = monitor.Multiplier;
            // Any change of monitor state invalidates the last result so it is recomputed.
            _upToDate = false;
        }

        private void PowerEnergyChange(object sender)
        {
            var monitor = sender as IEnergyMonitor;
            if (monitor == null)
            {
                throw new InvalidOperationException("Expecting an IEnergyMonitor here");
            }

            // Peak pulse power is only produced when the monitor measures energy, not power.
            _energy = monitor.EMType == EnergyMonitorType.Energy;
            _upToDate = false;
        }

        private void PulseWidthSettingsChange(object sender)
        {
            var manager = sender as IManageProgrammableSettings;
            if (manager == null)
            {
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");
            }

            SetProgrammableSettings(manager.GetSettings(ProgrammableCalculationNames.PeakPulsePower.ToString()));

            _upToDate = false;
        }

        /// <summary>
        /// Performs the invalidated calculations.
        /// </summary>
        public override void Calculate()
        {
            // Only defined for energy totals with a non-zero pulse width; otherwise null. An
            // energy of 0.002 with a pulse width of 10 µs (1e-5 s) and a multiplier of 1 gives
            // 200.
            _peakPulsePwr.Value = _energy && _pulseWidth != 0d ? _multiplier * (_total.Value / _pulseWidth) : (double?) null;
        }

        /// <summary>
        /// Evaluate results necessary to calculate this result.
        /// </summary>
        public override void InitializeDependentResults()
        {
            _total = GetDependentResult("powerEnergyTotal");

            _settingsManager = 
                _engine.GetInterfaceX(ResultEngineInterfaces.ServerIProgrammableCalculationConfiguration.ToString()) 
                as IManageProgrammableSettings;

            if (_settingsManager == null)
            {
                throw new InvalidOperationException(Name + " calculation is unable to find the result settings");
            }

            var settingsChangeNotifier = _settingsManager as ISupportServerChange;
            if (settingsChangeNotifier.AddCallback(_settingsChangeRouter) == false)
            {
                throw new InvalidOperationException(Name + " calculation failed to register for settings change events");
            }

            // Asks the server to raise the current settings at once, so the pulse width is loaded
            // before the first calculation.
            settingsChangeNotifier.EventRefresh(_settingsChangeRouter);

            var monitor = _engine.GetInterfaceX(ResultEngineInterfaces.ServerIEnergyMonitor.ToString())
                as ISupportServerChange;

            if (null == monitor)
            {
                throw new InvalidOperationException("AveragePulsePower is unable to the energy monitor");
            }

            if (!monitor.AddCallback(_eMonitorChangeRouter))
            {
                throw new InvalidOperationException("AveragePulsePower is unable to register for power/energy change events");
            }

            // Likewise pushes the current monitor type and multiplier immediately after
            // registering.
            monitor.EventRefresh(_eMonitorChangeRouter);
        }

        /// <summary>
        ///     Sets the programmable settings from a dictionary.
        /// </summary>
        /// <param name="nodes">The dictionary containing the results settings.</param>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            // When no pulse width is stored, this calculation's own defaults are written back to
            // the manager instead.
            if (!nodes.ContainsKey(PulseSettings.PulseWidth.ToString()))
            {
                // just back out
                _settingsChangeRouter.PulseWidthSettingsChange -= new Void_Object(PulseWidthSettingsChange);

                _settingsManager.AddSettings(ProgrammableCalculationNames.PeakPulsePower.ToString(),
                    GetProgrammableSettings());

                _settingsChangeRouter.PulseWidthSettingsChange += new Void_Object(PulseWidthSettingsChange);
                return;
            }

            // retrieve the settings.
            _pulseWidth = ((double)nodes[PulseSettings.PulseWidth.ToString()]) / 1e6; // us to sec.
        }

        /// <summary>
        /// Retrieves the programmable settings from this result.
        /// </summary>
        public IPersistentStateDictionary GetProgrammableSettings()
        {
            var dict = new PersistentStateDictionary();
            
            // Written back in microseconds so the value round-trips with SetProgrammableSettings.
            dict[PulseSettings.PulseWidth.ToString()] = _pulseWidth * 1e6;  // sec to us

            return dict;
        }
    }
}
