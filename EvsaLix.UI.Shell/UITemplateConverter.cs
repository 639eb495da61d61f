using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using EvsaLix.UI.Templating;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// Turns a <see cref="UITemplate"/> into the data template its XAML holds: the XAML's root
    /// is the data template, or a resource dictionary whose first data template is taken. Each
    /// template is loaded once.
    /// </summary>
    public class UITemplateConverter : IValueConverter
    {
        private static readonly Dictionary<Uri, DataTemplate> Templates = new Dictionary<Uri, DataTemplate>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is UITemplate template)) return null;
            if (!Templates.TryGetValue(template.Source, out var dataTemplate))
            {
                var component = XamlHelper.LoadComponent(template.Source);
                dataTemplate = component as DataTemplate
                               ?? (component as ResourceDictionary)?.Values.OfType<DataTemplate>().FirstOrDefault()
                               ?? throw new InvalidOperationException($"{template.Source} holds no data template.");
                Templates[template.Source] = dataTemplate;
            }

            return dataTemplate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
