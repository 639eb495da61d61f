namespace Fenreria.Interfaces
{
    /// <summary>
    /// One frame of camera data.
    /// </summary>
    public interface IFrame
    {
    }
}
