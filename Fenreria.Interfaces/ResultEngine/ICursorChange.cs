/*
 * Told when a cursor's tracking changes or it moves; a move passes the centre and rotation.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICursorChange : IServerChange
    {
        void CursorTrackingChange(object sender);

        void CursorPositionChange(System.Windows.Point center, double rotation);
    }
}
