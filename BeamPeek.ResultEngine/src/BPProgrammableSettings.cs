using EvsaLix.Results;

namespace BeamPeek.ResultEngine
{
    /// <summary>
    /// Programmable keys that are handled by the Beam Width result.
    /// </summary>
    public class BPProgrammableSettings
    {
        /// <summary>
        /// Keys are matched by these names, so renaming a string breaks the link to the setting it
        /// stands for.
        /// </summary>
        public static readonly CalculationSettingKey<int> WAVELENGTH =
                new CalculationSettingKey<int>("wavelength");

        public static readonly CalculationSettingKey<BeamWidthBasisType> BEAMWIDTH_BASIS =
                new CalculationSettingKey<BeamWidthBasisType>("beamWidthBasis");
    }
}
