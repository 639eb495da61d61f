namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// The noise added to the rendered frames.
    /// </summary>
    public interface INoise
    {
        NoiseDistribution NoiseType { get; set; }

        /// <summary>
        /// Signal to noise ratio of the peak, in dB.
        /// </summary>
        double NoiseDB { get; set; }

        /// <summary>
        /// A constant added to every pixel, in percent of full scale.
        /// </summary>
        double OffsetDC { get; set; }
    }
}
