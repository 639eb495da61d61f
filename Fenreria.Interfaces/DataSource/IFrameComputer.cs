namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Computes on each frame the data source delivers.
    /// </summary>
    public interface IFrameComputer
    {
    }
}
