/*
 * Event data that carries a chart margin as a WPF Thickness, which is set once through the
 * constructor.
 */
using System;
using System.Windows;

namespace EvsaLix.UI
{
    public class ChartMarginEventArgs : EventArgs
    {
        public Thickness Margin { get; }

        public ChartMarginEventArgs(Thickness margin)
        {
            Margin = margin;
        }
    }
}
