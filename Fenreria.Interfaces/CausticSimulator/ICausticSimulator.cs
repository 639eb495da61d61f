using Fenreria.Interfaces.BeamMaker;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.CausticSimulator
{
    /// <summary>
    /// Sets the software camera's beam as it would look at a z position along a caustic: lengths
    /// in mm, widths in microns, divergence in mrad, wavelength in nm, centroid in pixels.
    /// </summary>
    public interface ICausticSimulator : ISupportServerChange
    {
        double Intensity { get; set; }

        double BeamPower { get; set; }

        double Rotation { get; set; }

        double Ellipticity { get; set; }

        int CentroidX { get; set; }

        int CentroidY { get; set; }

        double ZLoc { get; set; }

        double Z0 { get; set; }

        double W0 { get; set; }

        double Theta { get; set; }

        double Lambda { get; set; }

        double M2 { get; set; }

        NoiseDistribution NoiseDistribution { get; }

        double SNR { get; set; }

        double NoiseDCOffset { get; set; }

        double Astigmatism { get; set; }

        IBeamGeometry Geometry { set; }

        IBeamAlignment Alignment { get; set; }

        bool UseBeamAlignment { get; set; }

        void SetGaussianNoise();

        void SetNoNoise();
    }
}
