using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// The noise added to the rendered frames; a change is told to INoiseChange callbacks.
    /// </summary>
    public interface INoise : ISupportServerChange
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

        void GetNoiseDBRange(out double min, out double max, out double defaultValue);

        void GetOffsetDCRange(out double min, out double max, out double defaultValue);
    }
}
