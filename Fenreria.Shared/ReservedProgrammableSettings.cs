using EvsaLix.Results;

namespace Fenreria.Shared
{
    /// <summary>
    /// Settings every result engine holds.
    /// </summary>
    public static class ReservedProgrammableSettings
    {
        /// <summary>
        /// The laser wavelength in nm.
        /// </summary>
        public static readonly CalculationSettingKey<double> WAVELENGTH = new CalculationSettingKey<double>("wavelength");
    }
}
