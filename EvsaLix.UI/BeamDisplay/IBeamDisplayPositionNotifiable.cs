using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Told by a display where the mouse is and where the user drags the cursor, in display
    /// coordinates; null when there is no such point.
    /// </summary>
    public interface IBeamDisplayPositionNotifiable
    {
        void HandleMousePosition(Point? position);

        void HandleCursorOverridePosition(Point? position);
    }
}
