/*
 * Holds chart helper types: ChartBounds stores optional X and Y limits and works out a width only
 * when both X limits are known. ChartCommands exposes a routed reset-range command, and
 * ChartBoundsEventArgs carries a ChartBounds in an event.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;
using EvsaLix.Extensions;
using EvsaLix.UI.ProfileDisplay;

namespace EvsaLix.UI.Charts
{
    /// <summary>
    /// Any limit may be null when that side of the range is unknown.
    /// </summary>
    public class ChartBounds
    {
        public ChartBounds(double? minX, double? maxX, double? minY, double? maxY)
        {
            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
        }

        public double? MaxX { get; }

        public double? MaxY { get; }

        public double? MinX { get; }

        public double? MinY { get; }

        /// <summary>
        /// Null unless both X limits are set; MinX 2 and MaxX 10 give 8.
        /// </summary>
        public double? Width
        {
            get
            {
                var maxX = MaxX;
                var minX = MinX;
                if (maxX.HasValue && minX.HasValue)
                {
                    return maxX.Value - minX.Value;
                }

                return null;
            }
        }
    }

    public static class ChartCommands
    {
        /// <summary>
        /// A single shared RoutedCommand instance, so command bindings and sources anywhere in the
        /// UI refer to the same command.
        /// </summary>
        public static readonly RoutedCommand ResetRangeCommand = new RoutedCommand("ResetRange", typeof(ChartCommands));
    }

    public class ChartBoundsEventArgs : EventArgs
    {
        public ChartBoundsEventArgs(ChartBounds bounds)
        {
            Bounds = bounds;
        }

        public ChartBounds Bounds { get; }
    }

}
