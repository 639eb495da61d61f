/*
 * WPF value converter that picks an icon for a data source by its name, usable directly in XAML as
 * a markup extension. Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using EvsaLix.UI;
using EvsaLix.UI.Icons;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.UI.Client.Converters
{
    public class DataSourceToIconDescriptorConverter : MarkupExtension, IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is null or not an IDSInfo yields a null name, which matches no case.
            // Names are compared exactly and case-sensitively; four names map to dedicated
            // data-source icons and the file console maps to a file icon.
            switch ((value as IDSInfo)?.DataSourceName)
            {
                case "SP300":
                    return DataSourceIcons.Sp300;
                case "Pyrocam_III_HR":
                    return DataSourceIcons.PyrocamIiihr;
                case "Pyrocam_IV":
                    return DataSourceIcons.PyrocamIv;
                case "BeamMaker":
                    return DataSourceIcons.BeamMaker;
                case "FileConsole":
                    return FileIcons.File;
            }

            // Every unmatched name, including null, gets the generic camera icon.
            return DataSourceIcons.Camera;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Overrides of MarkupExtension

        /// <summary>
        /// Returning this lets XAML use the converter inline without declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
