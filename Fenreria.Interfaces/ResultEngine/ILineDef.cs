using System.Windows;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A straight run of pixels in full-frame coordinates; End is inclusive.
    /// </summary>
    public interface ILineDef
    {
        Point Start { get; }

        Point End { get; }
    }
}
