/*
 * Makes a ToolTip follow the mouse vertically over its placement target. On Opened, the tooltip is
 * positioned at once and the target's MouseMove is subscribed; on Closed, that handler is removed
 * again. The handlers are static, and all state is read from the ToolTip and its target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace EvsaLix.UI.BeamDisplay
{
    public class ColorBarToolTipBehavior : Behavior<ToolTip>
    {
       protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Opened += ToolTip_Opened;
            AssociatedObject.Closed += ToolTip_Closed;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Opened -= ToolTip_Opened;
            AssociatedObject.Closed -= ToolTip_Closed; 
        }

        private static void MoveToolTip(IInputElement target, ToolTip toolTip)
        {
            if (toolTip == null || target == null) return;
            toolTip.Placement = PlacementMode.Relative;
            // Centres the tooltip on the pointer: with the pointer at y = 100 and a tooltip 40
            // high, the offset is 80.
            toolTip.VerticalOffset = Mouse.GetPosition(target).Y - toolTip.ActualHeight / 2.0;
        }

        private static void ToolTip_Closed(object sender, RoutedEventArgs e)
        {
            var tt = (ToolTip)sender;
            if (tt.PlacementTarget is FrameworkElement target)
            {
                target.MouseMove -= ToolTipTargetPreviewMouseMove;
            }
        }

        private static void ToolTip_Opened(object sender, RoutedEventArgs e)
        {
            var tt = (ToolTip)sender;
            if (tt.PlacementTarget is FrameworkElement target)
            {
                MoveToolTip(target, tt);
                target.MouseMove += ToolTipTargetPreviewMouseMove;
            }
        }

        private static void ToolTipTargetPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Reads the target's ToolTip property; if it is not a ToolTip object, MoveToolTip
            // returns without moving anything.
            var toolTip = (sender as FrameworkElement)?.ToolTip as ToolTip;
            MoveToolTip(sender as IInputElement, toolTip);
        }
    }
}
