using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Whether widths are measured along the frame axes (on axis) or along the beam's own axes;
    /// a change calls <see cref="IAxisChange"/>.
    /// </summary>
    public interface IIndicateOnAxis : ISupportServerChange
    {
        bool OnAxis { get; }
    }
}
