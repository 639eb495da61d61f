using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Turns the cursor's change calls into an event; the cursor is the sender.
    /// </summary>
    public class CursorChangeRouter : MarshalByRefObject, ICursorChange
    {
        public event Void_Object CursorTrackingChange;

        /// <summary>
        /// The cursor's center and rotation, on each move.
        /// </summary>
        public event Action<System.Windows.Point, double> CursorPositionChange;

        void ICursorChange.CursorTrackingChange(object sender) => CursorTrackingChange?.Invoke(sender);

        void ICursorChange.CursorPositionChange(System.Windows.Point center, double rotation) => CursorPositionChange?.Invoke(center, rotation);
    }
}
