/*
 * Keeps a grid view's leading columns as declared and fills the rest from a bound collection of
 * GridViewColumn objects. The tail is rebuilt whenever the fixed count changes, the source is
 * replaced, or a source that raises change events reports a change. Each rebuild first trims
 * trailing columns down to the fixed count, then appends the source's columns in source order.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvsaLix.UI.Controls
{
    /// <summary>
    /// Lets a grid view keep its first columns as declared and take the rest from a (changing)
    /// list of columns.
    /// </summary>
    public static class GridViewAssist
    {
        public static readonly DependencyProperty FixedColumnCountProperty =
            DependencyProperty.RegisterAttached("FixedColumnCount", typeof(int), typeof(GridViewAssist),
                                                new PropertyMetadata(0, OnFixedColumnCountChanged));

        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached("ColumnsSource", typeof(IEnumerable), typeof(GridViewAssist),
                                                new PropertyMetadata(null, OnColumnsSourceChanged));

        /// <summary>
        /// Holds the exact delegate subscribed to the current source, so it can be unsubscribed
        /// when the source is replaced; a new lambda would not match the subscribed one.
        /// </summary>
        private static readonly DependencyProperty ColumnsSourceHandlerProperty =
            DependencyProperty.RegisterAttached("ColumnsSourceHandler", typeof(NotifyCollectionChangedEventHandler), typeof(GridViewAssist),
                                                new PropertyMetadata(null));

        public static int GetFixedColumnCount(GridView gridView) => (int)gridView.GetValue(FixedColumnCountProperty);

        public static void SetFixedColumnCount(GridView gridView, int value) => gridView.SetValue(FixedColumnCountProperty, value);

        public static IEnumerable GetColumnsSource(GridView gridView) => (IEnumerable)gridView.GetValue(ColumnsSourceProperty);

        public static void SetColumnsSource(GridView gridView, IEnumerable value) => gridView.SetValue(ColumnsSourceProperty, value);

        private static void OnFixedColumnCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridView = (GridView)d;
            // With no source set, a change of the fixed count does not trim columns; they are
            // trimmed at the next refresh.
            if (GetColumnsSource(gridView) != null)
            {
                Refresh(gridView);
            }
        }

        private static void OnColumnsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridView = (GridView)d;

            // The old handler is removed before the new one is added, so a replaced source no
            // longer triggers rebuilds.
            if (e.OldValue is INotifyCollectionChanged oldSource &&
                gridView.GetValue(ColumnsSourceHandlerProperty) is NotifyCollectionChangedEventHandler oldHandler)
            {
                oldSource.CollectionChanged -= oldHandler;
                gridView.ClearValue(ColumnsSourceHandlerProperty);
            }

            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                // Every change event, whatever its action, leads to a full rebuild rather than
                // applying just that change.
                NotifyCollectionChangedEventHandler handler = (s, args) => Refresh(gridView);
                newSource.CollectionChanged += handler;
                gridView.SetValue(ColumnsSourceHandlerProperty, handler);
            }

            Refresh(gridView);
        }

        /// <summary>
        /// Replaces the columns after the fixed ones with the source's columns, in source order.
        /// </summary>
        private static void Refresh(GridView gridView)
        {
            var fixedCount = GetFixedColumnCount(gridView);

            // Example: with a fixed count of 2 and 5 columns, indices 4, 3 and 2 are removed,
            // leaving the first two.
            while (gridView.Columns.Count > fixedCount)
            {
                gridView.Columns.RemoveAt(gridView.Columns.Count - 1);
            }

            var source = GetColumnsSource(gridView);
            if (source == null)
            {
                return;
            }

            // OfType skips items that are not GridViewColumn, and ToList copies the items before
            // any is added.
            foreach (var column in source.OfType<GridViewColumn>().ToList())
            {
                gridView.Columns.Add(column);
            }
        }
    }
}
