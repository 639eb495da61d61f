/*
 * Told when the on-axis setting changes; true means frame axes.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IAxisChange : IServerChange
    {
        void AxisChange(bool onAxis);
    }
}
