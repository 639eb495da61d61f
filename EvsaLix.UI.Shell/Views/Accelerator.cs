using System;
using System.Windows.Input;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A routed command the shell window handles, with the key gesture that runs it (e.g.
    /// "Shift+Control+S"); without one, the routed command's own gestures run it.
    /// </summary>
    public class Accelerator
    {
        public Accelerator(RoutedCommandSink sink, string gesture = null)
        {
            Sink = sink ?? throw new ArgumentNullException(nameof(sink));
            if (!string.IsNullOrEmpty(gesture))
            {
                Gesture = (KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(gesture);
            }
        }

        public RoutedCommandSink Sink { get; }

        public KeyGesture Gesture { get; }
    }
}
