using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The crosshair, in full-frame pixels; changes call <see cref="ICrosshairChange"/>.
    /// </summary>
    public interface ICrosshair : ISupportServerChange
    {
        Point Center { get; }

        CrosshairTracking Tracking { get; }
    }
}
