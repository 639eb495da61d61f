/*
 * Event data that carries one WPF screen rectangle, set in the constructor and read-only
 * afterward.
 */
using System;
using System.Windows;

namespace EvsaLix.UI.Charts
{
    public class ChartScreenAreaEventArgs : EventArgs
    {
        public ChartScreenAreaEventArgs(Rect screenArea)
        {
            ScreenArea = screenArea;
        }

        public Rect ScreenArea { get; }
    }
}
