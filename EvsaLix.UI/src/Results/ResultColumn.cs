/*
 * Describes one result column for WPF markup: the field it shows, its header, sort order,
 * visibility, cell template or template selector, and width limits. Each setting is a dependency
 * property, so it can be styled and bound. The CLR properties only call GetValue and SetValue, and
 * WPF bindings set the dependency properties directly, so code added to those wrappers would not
 * always run.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvsaLix.Extensions.ValueTypes;

#nullable enable

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// Deriving from FrameworkElement gives each column a DataContext and binding support.
    /// </summary>
    public class ResultColumn : FrameworkElement
    {
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("Field", typeof(string), typeof(ResultColumn), new PropertyMetadata(null));
        /// <summary>
        /// A column that never sets SortOrder starts from SortOrder(0).
        /// </summary>
        public static readonly DependencyProperty SortOrderProperty = DependencyProperty.Register("SortOrder", typeof(SortOrder), typeof(ResultColumn), new PropertyMetadata(new SortOrder(0)));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ResultColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ResultColumn), new PropertyMetadata(true));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(ResultColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty CellTemplateSelectorProperty = DependencyProperty.Register("CellTemplateSelector", typeof(DataTemplateSelector), typeof(ResultColumn), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to NaN, meaning no width is set. It binds two-way by default and sends each
        /// change back to its source as soon as it happens.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth", typeof(double), typeof(ResultColumn), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, false, UpdateSourceTrigger.PropertyChanged));
        /// <summary>
        /// The minimum width defaults to 80.
        /// </summary>
        public static readonly DependencyProperty ColumnMinWidthProperty = DependencyProperty.Register("ColumnMinWidth", typeof(double), typeof(ResultColumn), new PropertyMetadata(80d));
        public double ColumnMinWidth
        {
            get => (double)GetValue(ColumnMinWidthProperty);
            set => SetValue(ColumnMinWidthProperty, value);
        }

        public double ColumnWidth
        {
            get => (double)GetValue(ColumnWidthProperty);
            set => SetValue(ColumnWidthProperty, value);
        }

        public DataTemplateSelector? CellTemplateSelector
        {
            // The cast accepts null, since an unset reference-type dependency property returns its
            // null default.
            get => (DataTemplateSelector)GetValue(CellTemplateSelectorProperty);
            set => SetValue(CellTemplateSelectorProperty, value);
        }

        public DataTemplate? CellTemplate
        {
            get => (DataTemplate)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        public string? Field
        {
            get => (string)GetValue(FieldProperty);
            set => SetValue(FieldProperty, value);
        }

        /// <summary>
        /// The converter lets markup give SortOrder as a string.
        /// </summary>
        [TypeConverter(typeof(SortOrderTypeConverter))]
        public SortOrder SortOrder
        {
            get => (SortOrder)GetValue(SortOrderProperty);
            set => SetValue(SortOrderProperty, value);
        }

        public string? Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }

        public ResultColumn()

        {

        }
    }
}
