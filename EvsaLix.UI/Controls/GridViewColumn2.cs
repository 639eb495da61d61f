using System.Threading;
using System.Windows;
using System.Windows.Controls;
using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.UI.Controls
{
    /// <summary>
    /// A grid view column with an id, a sort order, a minimum width and a width that can be bound
    /// two-way (NaN sizes the column to its content).
    /// </summary>
    public class GridViewColumn2 : GridViewColumn
    {
        public static readonly DependencyProperty SortOrderProperty =
            DependencyProperty.Register(nameof(SortOrder), typeof(SortOrder), typeof(GridViewColumn2),
                                        new PropertyMetadata(default(SortOrder)));

        public static readonly DependencyProperty BoundWidthProperty =
            DependencyProperty.Register(nameof(BoundWidth), typeof(double), typeof(GridViewColumn2),
                                        new FrameworkPropertyMetadata(double.NaN,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      (d, e) => ((GridViewColumn2)d).Width = (double)e.NewValue));

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.Register(nameof(MinWidth), typeof(double), typeof(GridViewColumn2),
                                        new PropertyMetadata(0.0));

        private static long _lastId;

        public long Id { get; } = Interlocked.Increment(ref _lastId);

        public SortOrder SortOrder
        {
            get => (SortOrder)GetValue(SortOrderProperty);
            set => SetValue(SortOrderProperty, value);
        }

        public double BoundWidth
        {
            get => (double)GetValue(BoundWidthProperty);
            set => SetValue(BoundWidthProperty, value);
        }

        public double MinWidth
        {
            get => (double)GetValue(MinWidthProperty);
            set => SetValue(MinWidthProperty, value);
        }

        /// <summary>
        /// A width the user sets by dragging is passed on to the bound width.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == WidthProperty)
            {
                SetCurrentValue(BoundWidthProperty, e.NewValue);
            }
        }
    }
}
