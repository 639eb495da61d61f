namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// The centre of the rendered spot as fractions (0..1) of the frame's width and height.
    /// </summary>
    public interface IBMBeamLocation
    {
        double XLoc { get; set; }

        double YLoc { get; set; }
    }
}
