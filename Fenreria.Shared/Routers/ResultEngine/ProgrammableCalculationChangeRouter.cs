/*
 * Relays each settings-change call of the programmable calculations to the event of the same name,
 * one event per kind of setting, passing the sender unchanged. It also relays SettingsDistribute
 * with no argument. Each call does nothing when the matching event has no subscriber. The methods
 * are explicit, so they are reached only through IProgrammableCalculationChange and can share
 * names with the events. As a MarshalByRefObject, the router can be passed by reference to another
 * application domain.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Turns the settings manager's change calls into events.
    /// </summary>
    public class ProgrammableCalculationChangeRouter : MarshalByRefObject, IProgrammableCalculationChange
    {
        public event Void_Object PulseRateSettingsChange;
        public event Void_Object PulseWidthSettingsChange;
        public event Void_Object EfficiencySettingsChange;
        public event Void_Object KnifeEdgeSettingsChange;
        public event Void_Object MovingSlitSettingsChange;
        public event Void_Object BeamWidthBasisSettingsChange;
        public event Void_Object PercentPeakSettingsChange;
        public event Void_Object PercentTotalSettingsChange;
        public event Void_Object SmallestApertureSettingsChange;
        public event Void_Object CalibrationOffsetSettingsChange;
        public event Void_Object PositionalStabilitySettingsChange;
        /// <summary>
        /// The write-to-file and read-to-file changes are relayed like the other settings here;
        /// this class only raises the events and does no file access.
        /// </summary>
        public event Void_Object WriteToFileSettingsChange;
        public event Void_Object ReadFromFileSettingsChange;
        /// <summary>
        /// Unlike every other event in this class, it carries no sender, so subscribers get no
        /// argument at all.
        /// </summary>
        public event Action SettingsDistribute;

        /// <summary>
        /// The null-conditional Invoke reads the delegate once, so a handler removed on another
        /// thread between the check and the call cannot cause a null reference.
        /// </summary>
        void IProgrammableCalculationChange.PulseRateSettingsChange(object sender) => PulseRateSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.PulseWidthSettingsChange(object sender) => PulseWidthSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.EfficiencySettingsChange(object sender) => EfficiencySettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.KnifeEdgeSettingsChange(object sender) => KnifeEdgeSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.MovingSlitSettingsChange(object sender) => MovingSlitSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.BeamWidthBasisSettingsChange(object sender) => BeamWidthBasisSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.PercentPeakSettingsChange(object sender) => PercentPeakSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.PercentTotalSettingsChange(object sender) => PercentTotalSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.SmallestApertureSettingsChange(object sender) => SmallestApertureSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.CalibrationOffsetSettingsChange(object sender) => CalibrationOffsetSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.PositionalStabilitySettingsChange(object sender) => PositionalStabilitySettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.WriteToFileSettingsChange(object sender) => WriteToFileSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.ReadFromFileSettingsChange(object sender) => ReadFromFileSettingsChange?.Invoke(sender);
        void IProgrammableCalculationChange.SettingsDistribute() => SettingsDistribute?.Invoke();
    }
}
