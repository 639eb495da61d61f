/*
 * Multi-value WPF converter that wraps a name and a description into a contextual tooltip, usable
 * directly as a XAML markup extension. Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.UI.Client.Converters
{
    public class DataSourceToToolTipConverter : MarkupExtension, IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply exactly two values, name first; any other count yields no
            // tooltip.
            if (values.Length != 2) return null;

            // Non-string values become null here and are passed on as a null header or
            // description.
            var name = values[0] as string;
            var description = values[1] as string;

            // The Lazy wrappers return the values captured at conversion time.
            return new ContextualToolTip
            {
                Header = new Lazy<string>(() => name),
                Description = new Lazy<string>(() => description)
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Overrides of MarkupExtension

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion
    }
}
