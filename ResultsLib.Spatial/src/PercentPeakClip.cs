/*
 * Produces a hidden integer clip level equal to a fraction of the "powerEnergyPeak" result, 0.90
 * by default, and never below 1. The fraction is a programmable setting stored in the settings
 * manager under the PercentPeak name. InitializeDependentResults registers with the manager and
 * asks for an initial refresh, and later changes arrive through the settings router. When the
 * stored settings lack the fraction, the current one is written back.
 */
using System;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;
using EvsaLix.Configuration;
using Fenreria.Shared.Routers.Result_Engine;

namespace ResultsLib.Spatial
{
    public class PercentPeakClip : Calculation, IProgrammableCalculation
    {
        private double _clipPercent;

        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter;
        private readonly AxisChangeRouter _axisChangeRouter;

        private IManageProgrammableSettings _settingsManager = null;

        private IResult _peak;
        private readonly IResult _clip;

        public PercentPeakClip()
        {
            _clipPercent = 0.90;

            _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
            _axisChangeRouter = new AxisChangeRouter();

            // The same PercentPeak name keys the settings that are read and written below.
            Name = ProgrammableCalculationNames.PercentPeak.ToString();

            _clip = AddResult("percentPeakClip", ResultType.Generic);
            _clip.Hide();

            _settingsChangeRouter.PercentPeakSettingsChange += _settingsChangeRouter_PercentPeakSettingsChange;
        }

        public override void InitializeDependentResults()
        {
            _peak = GetDependentResult("powerEnergyPeak");

            _settingsManager = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.ResultSettingsManager.ToString());
            if (_settingsManager == null)
                { throw new InvalidOperationException(Name + " calculation is unable to find the result settings"); }

            if (!_settingsManager.AddCallback(_settingsChangeRouter))
            { throw new InvalidOperationException(Name + " calculation failed to register for settings change events"); }

            _settingsManager.EventRefresh(_settingsChangeRouter);
        }


        public override void Dispose()
        {
            // Removes the router registered in InitializeDependentResults.
            _settingsManager.RemoveCallback(_settingsChangeRouter);
            
            base.Dispose();
        }

        private void _settingsChangeRouter_PercentPeakSettingsChange(object sender)
        {
            IManageProgrammableSettings settingsManager = (IManageProgrammableSettings)sender;
            if(settingsManager == null) 
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            SetProgrammableSettings(settingsManager.GetSettings(ProgrammableCalculationNames.PercentPeak.ToString()));
        }

        public override void Calculate()
        {
            // For example, 0.90 × 1000 = 900. The int cast truncates, so 0.90 × 15 = 13.5 gives
            // 13, and a product that truncates to 0 is raised to 1, so the clip never reaches 0.
            _clip.Value = Math.Max((int)(this._clipPercent * _peak.Value), 1);
        }

        public double ClipPercent
        {
            get
            {
                return _clipPercent;
            }

            set
            {
                // An unchanged value returns without marking the result stale.
                if (_clipPercent == value)
                    return;

                _clipPercent = value;
                _upToDate = false;
            }
        }

        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            bool updateSettingsInSettingsManager = false;

            // A stored fraction goes through the ClipPercent setter; a missing one keeps the
            // current value and triggers the write-back below.
            if (nodes.ContainsKey(PercentPeakSettings.ClipPercent.ToString()))
            {
                this.ClipPercent = (double)nodes[PercentPeakSettings.ClipPercent.ToString()];
            }
            else
                updateSettingsInSettingsManager = true;

            if (updateSettingsInSettingsManager)
            {
                // The handler is detached around AddSettings, so any change notification raised by
                // that write does not re-enter this method.
                _settingsChangeRouter.PercentPeakSettingsChange -= _settingsChangeRouter_PercentPeakSettingsChange;
                _settingsManager.AddSettings(ProgrammableCalculationNames.PercentPeak.ToString(), this.GetProgrammableSettings());
                _settingsChangeRouter.PercentPeakSettingsChange += _settingsChangeRouter_PercentPeakSettingsChange;
            }
        }

        public IPersistentStateDictionary GetProgrammableSettings()
        {
            // A new dictionary holding only the clip fraction, under the same key that
            // SetProgrammableSettings reads.
            IPersistentStateDictionary pod = new PersistentStateDictionary();
            pod[PercentPeakSettings.ClipPercent.ToString()] = _clipPercent;

            return pod;
        }
    }
}
