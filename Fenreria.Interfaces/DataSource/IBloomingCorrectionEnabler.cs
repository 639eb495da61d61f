namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Switches the camera's blooming correction, which depends on the wavelength.
    /// </summary>
    public interface IBloomingCorrectionEnabler
    {
        int WaveLength { set; }

        /// <summary>
        /// Whether the camera can correct blooming at the wavelength set.
        /// </summary>
        bool CorrectionIsAvailable { get; }

        bool Enabled { get; set; }
    }
}
