/*
 * Told when a crosshair's tracking changes or it moves; a move passes only the new centre.
 */
using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICrosshairChange : IServerChange
    {
        void CrosshairTrackingChange(object sender);

        void CrosshairPositionChange(Point center);
    }
}
