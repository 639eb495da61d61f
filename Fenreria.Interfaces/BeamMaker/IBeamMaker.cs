namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// The beam the software camera renders.
    /// </summary>
    public interface IBeamMaker
    {
        GeneratorType BeamType { get; set; }

        /// <summary>
        /// The peak as a fraction of full scale at the reference exposure.
        /// </summary>
        double BeamIntensityScale { get; set; }

        double BeamPower { get; set; }

        /// <summary>
        /// The second-moment (4 sigma) diameters in microns.
        /// </summary>
        double BeamWidthX { get; set; }

        double BeamWidthY { get; set; }

        /// <summary>
        /// The turn of the X axis of the spot, in radians.
        /// </summary>
        double BeamAngle { get; set; }
    }
}
