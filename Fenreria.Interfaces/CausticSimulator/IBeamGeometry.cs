namespace Fenreria.Interfaces.CausticSimulator
{
    /// <summary>
    /// Separate X and Y waists: z locations in mm, widths in microns, divergences in mrad.
    /// </summary>
    public interface IBeamGeometry
    {
        double XWaistZLocation { get; }

        double XWaistWidth { get; }

        double XDivergence { get; }

        double YWaistZLocation { get; }

        double YWaistWidth { get; }

        double YDivergence { get; }
    }
}
