/*
 * One-way WPF converter that builds an identifier string from a data source's name, also usable
 * directly as a XAML markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.UI.Client.Converters
{
    public class DataSourceToIdConverter:MarkupExtension, IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dataSource = value as IDSInfo;
            // Anything that is not an IDSInfo, including null, converts to null.
            if (dataSource == null)
            {
                return null;
            }

            // A source named "Camera1" becomes "Camera1Toggle".
            return dataSource.DataSourceName + "Toggle";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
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
