namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Keys of the positional stability's file nodes (ProgrammableCalculationNames.WriteToFile,
    /// ReadFromFile): the centroids (IEnumerable of Point), the frame (IFrame), the units text,
    /// the last centroid (Px, Py), the mean (Cx, Cy), the spreads (Dx, Dy, Ds) and the orientation (Theta).
    /// </summary>
    public enum PositionalStabilitySettings
    {
        Points,
        Frame,
        Units,
        Px,
        Py,
        Cx,
        Cy,
        Dx,
        Dy,
        Ds,
        Theta,
    }
}
