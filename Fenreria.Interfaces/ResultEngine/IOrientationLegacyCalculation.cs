namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The legacy beam orientation in radians from the pixels above a clip level
    /// (long.MinValue: every pixel).
    /// </summary>
    public interface IOrientationLegacyCalculation
    {
        double Orientation(double centroidX, double centroidY, ILineCollection lines, long clip);
    }
}
