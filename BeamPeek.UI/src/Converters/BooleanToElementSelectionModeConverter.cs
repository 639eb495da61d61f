/*
 * A converter between a boolean and chart element selection that also serves as its own markup
 * extension, so XAML can use it inline.
 */
namespace BeamPeek.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    using DevExpress.Xpf.Charts;

    public class BooleanToElementSelectionModeConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // True gives Single; false or a non-boolean gives None, and null passes through as
            // null.
            return value is bool && (bool) value ? ElementSelectionMode.Single : ElementSelectionMode.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Only Single converts back to true; any other mode or non-mode value gives false.
            return value is ElementSelectionMode && (ElementSelectionMode) value == ElementSelectionMode.Single;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
