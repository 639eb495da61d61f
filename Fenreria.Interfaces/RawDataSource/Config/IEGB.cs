namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// A camera's exposure, gain and black level; their changes call <see cref="IEGBChange"/>.
    /// </summary>
    public interface IEGB
    {
        void GetExposureRange(out double min, out double max, out double defaultValue, out string units);

        /// <summary>
        /// In the units GetExposureRange gives, clamped to the range.
        /// </summary>
        double Exposure { get; set; }

        void GetGainRange(out double min, out double max, out double defaultValue, out string units);

        /// <summary>
        /// The factor the signal is amplified by, clamped to its range.
        /// </summary>
        double Gain { get; set; }

        void GetBlacklevelRange(out int min, out int max);

        /// <summary>
        /// Counts added to every pixel, clamped to its range.
        /// </summary>
        int Blacklevel { get; set; }
    }
}
