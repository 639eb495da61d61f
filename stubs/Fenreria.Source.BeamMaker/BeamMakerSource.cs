// Stands in for the software camera "BeamMaker" (Fenreria.Source.BeamMaker.dll), a data source
// that renders a simulated beam. Here the assembly only has to exist: the hardware part offers
// its built-in instrument simulator when this file stands beside it. The camera itself comes
// with a later part.
namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Marks the software camera's assembly.
    /// </summary>
    public static class BeamMakerSource
    {
    }
}
