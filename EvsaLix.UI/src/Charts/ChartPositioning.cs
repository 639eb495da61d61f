/*
 * Attached properties that pin a framework element to an X location on a chart, kept in three
 * linked forms: a fraction of the data width, an X value in chart data units, and a screen X
 * coordinate. Setting any one of them converts it through the chart's data bounds and coordinate
 * mapping and writes the others. A static map from each chart to its attached elements, both held
 * weakly, lets the chart's bounds and screen-area events recompute every attached element. While
 * recomputing, a private flag on the element makes the change callbacks return early, so the
 * writes do not start another conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvsaLix.UI.Charts
{
    public sealed class ChartPositioning
    {
        /// <summary>
        /// Fraction of the chart's data width, where null means unset. It binds two-way by default,
        /// so converted values written here reach the bound source.
        /// </summary>
        public static readonly DependencyProperty ChartXPercentageProperty = DependencyProperty.RegisterAttached("ChartXPercentage", typeof(Percentage), typeof(ChartPositioning), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChartXPercentageChanged));

        /// <summary>
        /// X in chart data units, where NaN means unset. It also binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty ChartXPositionProperty = DependencyProperty.RegisterAttached("ChartXPosition", typeof(double), typeof(ChartPositioning), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChartXPositionChanged));

        /// <summary>
        /// Screen X from the chart's coordinate mapping, where NaN means unset. Its plain metadata
        /// does not ask for two-way binding by default, unlike the other two.
        /// </summary>
        public static readonly DependencyProperty ScreenXPositionProperty =
            DependencyProperty.RegisterAttached("ScreenXPosition", typeof(double), typeof(ChartPositioning), new PropertyMetadata(double.NaN, OnScreenXPositionChanged));

        /// <summary>
        /// The chart the element is positioned against. Changing it moves the element's event
        /// handlers and map entry from the old chart to the new one.
        /// </summary>
        public static readonly DependencyProperty ChartProperty =
            DependencyProperty.RegisterAttached("Chart", typeof(IChartControl), typeof(ChartPositioning), new PropertyMetadata(null, OnChartChanged));

        /// <summary>
        /// Raised by UpdateXPositions while it writes, so the three change callbacks return early
        /// instead of converting again.
        /// </summary>
        private static readonly DependencyProperty IgnoreChangesProperty =
    DependencyProperty.RegisterAttached("IgnoreChanges", typeof(bool), typeof(ChartPositioning), new PropertyMetadata(false));

        /// <summary>
        /// Keys and values are weak references, so the map alone keeps neither charts nor elements
        /// alive. Lookups resolve each key in turn, so a search is linear in the number of charts.
        /// </summary>
        private static readonly Dictionary<WeakReference<IChartControl>, List<WeakReference<FrameworkElement>>> ChartMap
            = new Dictionary<WeakReference<IChartControl>, List<WeakReference<FrameworkElement>>>();

        private static void SetIgnoreChanges(DependencyObject element, bool value) { element.SetValue(IgnoreChangesProperty, value); }

        private static bool GetIgnoreChanges(DependencyObject element)
        {
            return (bool)element.GetValue(IgnoreChangesProperty);
        }

        public static IChartControl GetChart(FrameworkElement element) { return (IChartControl)element.GetValue(ChartProperty); }

        public static Percentage GetChartXPercentage(FrameworkElement element) { return (Percentage)element.GetValue(ChartXPercentageProperty); }

        public static double GetChartXPosition(FrameworkElement element) { return (double)element.GetValue(ChartXPositionProperty); }

        public static double GetScreenXPosition(FrameworkElement element) { return (double)element.GetValue(ScreenXPositionProperty); }

        public static void SetChart(FrameworkElement element, IChartControl value) { element.SetValue(ChartProperty, value); }

        public static void SetChartXPercentage(FrameworkElement element, Percentage value) { element.SetValue(ChartXPercentageProperty, value); }

        public static void SetChartXPosition(FrameworkElement element, double value) { element.SetValue(ChartXPositionProperty, value); }

        public static void SetScreenXPosition(FrameworkElement element, double value) { element.SetValue(ScreenXPositionProperty, value); }

        /// <summary>
        /// Returns the stored list itself, not a copy, or an empty array when no key resolves to
        /// this chart.
        /// </summary>
        private static IEnumerable<WeakReference<FrameworkElement>> FindAttachedFrameworkElements(IChartControl chartcontrol)
        {
            var key = ChartMap.Keys.FirstOrDefault(k =>
                                          {
                                              IChartControl actualObject;
                                              return k.TryGetTarget(out actualObject) && actualObject == chartcontrol;
                                          });
            if (key == null)
            {
                return Array.Empty<WeakReference<FrameworkElement>>();
            }

            return ChartMap[key];
        }

        /// <summary>
        /// Runs when an element's Chart property changes. The outgoing chart loses the three weak
        /// event handlers and this element's entry, and the incoming chart gets the handlers, a map
        /// entry and an immediate position update.
        /// </summary>
        private static void OnChartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }

            var outgoingChart = e.OldValue as IChartControl;
            if (outgoingChart != null)
            {
                WeakEventManager<IChartControl, ChartBoundsEventArgs>.RemoveHandler(outgoingChart, nameof(IChartControl.ChartDataBoundsChanged), OnChartDataBoundsChanged);
                WeakEventManager<IChartControl, ChartBoundsEventArgs>.RemoveHandler(outgoingChart, nameof(IChartControl.ChartVisibleBoundsChanged), OnChartVisualBoundsChanged);
                WeakEventManager<IChartControl, ChartScreenAreaEventArgs>.RemoveHandler(outgoingChart, nameof(IChartControl.ChartScreenAreaChanged), OnChartScreenAreaChanged);

                // Only the entry that resolves to this element is removed, and the chart's key
                // stays in the map even when its list becomes empty.
                var weakKey = ChartMap.Keys.FirstOrDefault(k =>
                                                               {
                                                                   IChartControl actualObject;
                                                                   return k.TryGetTarget(out actualObject) && actualObject == outgoingChart;
                                                               });
                if (weakKey != null)
                {
                    var weakReferences = ChartMap[weakKey];

                    var frameworkElementWeakReference = weakReferences.FirstOrDefault(wr =>
                    {
                        FrameworkElement frameworkElement;
                        return wr.TryGetTarget(out frameworkElement) && frameworkElement == element;
                    });

                    if (frameworkElementWeakReference != null)
                    {
                        weakReferences.Remove(frameworkElementWeakReference);
                    }
                }
            }

            var incomingChart = e.NewValue as IChartControl;
            if (incomingChart != null)
            {
                WeakEventManager<IChartControl, ChartBoundsEventArgs>.AddHandler(incomingChart, nameof(IChartControl.ChartDataBoundsChanged), OnChartDataBoundsChanged);
                WeakEventManager<IChartControl, ChartBoundsEventArgs>.AddHandler(incomingChart, nameof(IChartControl.ChartVisibleBoundsChanged), OnChartVisualBoundsChanged);
                WeakEventManager<IChartControl, ChartScreenAreaEventArgs>.AddHandler(incomingChart, nameof(IChartControl.ChartScreenAreaChanged), OnChartScreenAreaChanged);
            
                // An existing key for the chart is reused, so several elements share one list.
                var chartWeakReference = ChartMap.Keys.FirstOrDefault(k =>
                {
                    IChartControl actualObject;
                    return k.TryGetTarget(out actualObject) && actualObject == incomingChart;
                });

                List<WeakReference<FrameworkElement>> weakReferences;
                if (chartWeakReference == null)
                {
                    chartWeakReference = new WeakReference<IChartControl>(incomingChart);
                    weakReferences = new List<WeakReference<FrameworkElement>>();
                    ChartMap.Add(chartWeakReference, weakReferences);
                }
                else
                {
                    weakReferences = ChartMap[chartWeakReference];
                }

                // The element is appended without checking whether it is already listed.
                weakReferences.Add(new WeakReference<FrameworkElement>(element));
                // Positions the element at once from whichever of percentage or chart X it already
                // holds.
                UpdateXPositions(incomingChart, element);
            }
        }
        /// <summary>
        /// The three chart event handlers ignore their event data and refresh every element
        /// attached to the sending chart.
        /// </summary>
        private static void OnChartDataBoundsChanged(object sender, ChartBoundsEventArgs e)
        {
            if (!(sender is IChartControl chartControl))
            {
                return;
            }

            UpdateXPositions(chartControl);
        }

        private static void OnChartScreenAreaChanged(object sender, ChartScreenAreaEventArgs e)
        {
            if (!(sender is IChartControl chartControl))
            {
                return;
            }

            UpdateXPositions(chartControl);
        }

        private static void OnChartVisualBoundsChanged(object sender, ChartBoundsEventArgs e)
        {
            if (!(sender is IChartControl chartControl))
            {
                return;
            }

            UpdateXPositions(chartControl);
        }

        /// <summary>
        /// Entry point for a percentage change, skipped while the flag is raised or when no chart
        /// is attached.
        /// </summary>
        private static void OnChartXPercentageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement frameworkElement))
            {
                return;
            }

            if (GetIgnoreChanges(frameworkElement))
            {
                return;
            }

            var chartControl = GetChart(frameworkElement);
            if (chartControl == null)
            {
                return;
            }

            var percentageValue = e.NewValue as Percentage;

            // Clearing the percentage falls back to recomputing from the chart X value, if one is
            // set.
            if (percentageValue == null)
            {
                UpdateXPositions(chartControl, frameworkElement);
                return;
            }

            UpdateXByPercentage(chartControl, frameworkElement, percentageValue);
        }

        /// <summary>
        /// Entry point for a chart X change, with the same guards as the percentage callback.
        /// </summary>
        private static void OnChartXPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }

            if (GetIgnoreChanges(element))
            {
                return;
            }

            var chartControl = GetChart(element);
            if (chartControl == null)
            {
                return;
            }

            var xPosition = (double)e.NewValue;
            // NaN counts as cleared, so when a percentage is set the chart X is rebuilt from it.
            if (double.IsNaN(xPosition))
            {
                UpdateXPositions(chartControl, element);
                return;
            }

            UpdateXByPosition(chartControl, element, xPosition);
        }

        /// <summary>
        /// Entry point for a screen X change, with the same guards; a valid value is mapped back to
        /// chart X first.
        /// </summary>
        private static void OnScreenXPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }

            if (GetIgnoreChanges(element))
            {
                return;
            }

            var chartControl = GetChart(element);
            if (chartControl == null)
            {
                return;
            }

            var screenXPosition = (double)e.NewValue;
            if (double.IsNaN(screenXPosition))
            {
                UpdateXPositions(chartControl, element);
                return;
            }

            UpdateXByScreenPosition(chartControl, element, screenXPosition);
        }

        /// <summary>
        /// Chart X is MinX plus the data width times the fraction. For example, MinX 100 and width
        /// 200 at 25% give 150. Width is nullable, so unknown bounds give null and nothing is
        /// written.
        /// </summary>
        private static void UpdateXByPercentage(IChartControl chartControl, FrameworkElement frameworkElement, Percentage percentage)
        {
            var chartXPosition = chartControl.ChartDataBounds.MinX + chartControl.ChartDataBounds.Width * percentage.NormalizedValue;
            if (!chartXPosition.HasValue)
            {
                return;
            }

            var originalChartXPosition = GetChartXPosition(frameworkElement);
            if (double.IsNaN(originalChartXPosition) || Math.Abs(originalChartXPosition - chartXPosition.Value) > double.Epsilon)
            {
                // Each value is written only if it is unset or differs. Outside UpdateXPositions
                // the flag is clear, so these writes fire the other properties' callbacks in turn.
                frameworkElement.SetCurrentValue(ChartXPositionProperty, chartXPosition.Value);
            }

            // Maps the chart X with a Y of 0 and keeps only the screen X.
            var screenXPosition = chartControl.GetCoordinatesForValue(new ChartValue(chartXPosition.Value, 0)).X;
            var originalScreenXPosition = GetScreenXPosition(frameworkElement);
            if (double.IsNaN(originalScreenXPosition) || Math.Abs(originalScreenXPosition - screenXPosition) > double.Epsilon)
            {
                frameworkElement.SetCurrentValue(ScreenXPositionProperty, screenXPosition);
            }
        }

        /// <summary>
        /// Converts a chart X value into a screen X or a percentage. A missing or zero data width
        /// stops here, which also keeps the division further down from dividing by zero.
        /// </summary>
        private static void UpdateXByPosition(IChartControl chartControl, FrameworkElement frameworkElement, double position)
        {
            var width = chartControl.ChartDataBounds.Width;
            if (!width.HasValue || Math.Abs(width.Value) < double.Epsilon)
            {
                return;
            }

            // Values outside the data bounds are clamped, but the write is queued on the
            // dispatcher, so it lands after the current change and after any raised flag is
            // lowered, then re-enters the chart X callback. For example, with MaxX 300 a value of
            // 350 is later replaced by 300.
            if (position > chartControl.ChartDataBounds.MaxX)
            {
                frameworkElement.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        frameworkElement.SetCurrentValue(ChartXPositionProperty, chartControl.ChartDataBounds.MaxX);
                    }));
                return;
            }

            if (position < chartControl.ChartDataBounds.MinX)
            {
                frameworkElement.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        frameworkElement.SetCurrentValue(ChartXPositionProperty, chartControl.ChartDataBounds.MinX);
                    }));
                return;
            }

            // If the screen X changes it is written and the method returns, so the percentage is
            // only written on a pass where the screen X already matches.
            var screenXPosition = chartControl.GetCoordinatesForValue(new ChartValue(position, 0)).X;
            var originalScreenXPosition = GetScreenXPosition(frameworkElement);
            if (double.IsNaN(originalScreenXPosition) || Math.Abs(originalScreenXPosition - screenXPosition) > double.Epsilon)
            {
                frameworkElement.SetCurrentValue(ScreenXPositionProperty, screenXPosition);
                return;
            }

            // The fraction is kept within 0..1. For example, position 130 on MinX 100 and width
            // 120 gives 0.25.
            var percentage = Percentage.FromNormalizedPercentage(Math.Min(1.0, Math.Max(0.0, (position - chartControl.ChartDataBounds.MinX.Value) / width.Value)));
            // The write is skipped when the stored percentage compares equal.
            if (GetChartXPercentage(frameworkElement) != percentage)
            {
                frameworkElement.SetCurrentValue(ChartXPercentageProperty, percentage);
            }
        }

        /// <summary>
        /// Uses the chart's inverse mapping with a Y of 0, then follows the chart X path, including
        /// its clamping.
        /// </summary>
        private static void UpdateXByScreenPosition(IChartControl chartControl, FrameworkElement frameworkElement, double position)
        {
            var chartPosition = chartControl.GetValueForCoordinates(new Point(position, 0)).X;

            UpdateXByPosition(chartControl, frameworkElement, chartPosition);
        }

        /// <summary>
        /// Refreshes each attached element of the chart whose weak reference still resolves, and
        /// skips collected ones.
        /// </summary>
        private static void UpdateXPositions(IChartControl chartControl)
        {
            foreach (var wr in FindAttachedFrameworkElements(chartControl))
            {
                FrameworkElement frameworkElement;
                if (wr.TryGetTarget(out frameworkElement))
                {
                    UpdateXPositions(chartControl, frameworkElement);
                }
            }
        }

        /// <summary>
        /// Recomputes from the stored values with the flag raised, so the writes made here do not
        /// trigger further conversion. The percentage takes precedence over chart X, and if neither
        /// is set nothing is written.
        /// </summary>
        private static void UpdateXPositions(IChartControl chartControl, FrameworkElement frameworkElement)
        {
            SetIgnoreChanges(frameworkElement, true);
            var chartPercentage = GetChartXPercentage(frameworkElement);
            var chartXPosition = GetChartXPosition(frameworkElement);
            if (chartPercentage != null)
            {
                UpdateXByPercentage(chartControl, frameworkElement, chartPercentage);
            }
            else if (!double.IsNaN(chartXPosition))
            {
                UpdateXByPosition(chartControl, frameworkElement, chartXPosition);
            }

            // Clamp writes queued by UpdateXByPosition run only after this point, so they do pass
            // through the chart X callback.
            SetIgnoreChanges(frameworkElement, false);
        }
    }
}
