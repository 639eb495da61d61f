using System;
using System.ComponentModel;
using System.Globalization;

namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// Reads a <see cref="SortOrder"/> from its number as text (e.g. a XAML attribute "3").
    /// </summary>
    public class SortOrderTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Invariant culture whatever the culture argument, and surrounding spaces are
                // ignored. Non-numbers throw FormatException, and numbers beyond int throw
                // OverflowException.
                return new SortOrder(int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
            }

            // Other types go to the base converter, which throws NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
