/*
 * One-way WPF converter that hides the default partition name, usable directly as a XAML markup
 * extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Converters
{
    public class PartitionToDisplayNameConverter: MarkupExtension, IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            // Null, non-string, empty and exactly "Full Frame" (case-sensitive) all convert to
            // null, so only other partition names are shown.
            if (name == null || string.IsNullOrEmpty(name) || "Full Frame".Equals(name))
            {
                return null;
            }

            // Any other string is returned unchanged, so "Region A" stays "Region A".
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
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
