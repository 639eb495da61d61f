using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The cursor, in full-frame pixels; changes call <see cref="ICursorChange"/>.
    /// </summary>
    public interface ICursor : ISupportServerChange
    {
        Point Center { get; set; }

        /// <summary>
        /// The angle of the cursor's axes.
        /// </summary>
        double Rotation { get; }

        CrosshairTracking Tracking { get; set; }
    }
}
