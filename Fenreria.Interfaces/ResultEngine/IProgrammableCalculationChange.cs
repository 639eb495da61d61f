using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The change callback of <see cref="IManageProgrammableSettings"/>: one call per settings
    /// node, the manager as sender.
    /// </summary>
    public interface IProgrammableCalculationChange : IServerChange
    {
        void PulseRateSettingsChange(object sender);

        void PulseWidthSettingsChange(object sender);

        void EfficiencySettingsChange(object sender);

        void KnifeEdgeSettingsChange(object sender);

        void MovingSlitSettingsChange(object sender);

        void BeamWidthBasisSettingsChange(object sender);

        void PercentPeakSettingsChange(object sender);

        void PercentTotalSettingsChange(object sender);

        void SmallestApertureSettingsChange(object sender);

        void CalibrationOffsetSettingsChange(object sender);

        void PositionalStabilitySettingsChange(object sender);

        void WriteToFileSettingsChange(object sender);

        void ReadFromFileSettingsChange(object sender);

        /// <summary>
        /// Follows the node's change once every callback has had it.
        /// </summary>
        void SettingsDistribute();
    }
}
