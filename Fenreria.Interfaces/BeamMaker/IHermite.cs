namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// The Hermite-Gaussian mode orders of the rendered beam; 0 and 0 is the base mode.
    /// </summary>
    public interface IHermite
    {
        int MTerms { get; set; }

        int NTerms { get; set; }
    }
}
