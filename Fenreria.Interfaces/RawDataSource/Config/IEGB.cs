namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// A camera's exposure (with gain and black level, which these parts leave alone).
    /// </summary>
    public interface IEGB
    {
        void GetExposureRange(out double min, out double max, out double defaultValue, out string units);

        /// <summary>
        /// In the units GetExposureRange gives, clamped to the range.
        /// </summary>
        double Exposure { get; set; }
    }
}
