namespace Fenreria.Interfaces.CausticSimulator
{
    /// <summary>
    /// A beam that drifts across the frame along z (pixels per mm) at a fixed angle (degrees).
    /// </summary>
    public interface IBeamAlignment
    {
        double DxDz { get; set; }

        double DyDz { get; set; }

        double BeamAngle { get; set; }
    }
}
