/*
 * Exposes the profiling client's page templates as static read-only properties, each built by
 * UITemplate.FromUri from a component pack URI into this assembly's Templates folder. All the
 * initializers run together, in declaration order, when the class is first touched. An exception
 * from any one of them therefore fails the type initializer and leaves every template unreachable,
 * not just that one.
 */
using EvsaLix.UI.Templating;
using System;

namespace Fenreria.UI.Client.Templates
{
    /// <summary>
    /// Page templates for the profiling client, each loaded from a XAML file embedded in this
    /// assembly through a pack URI.
    /// </summary>
    public static class ClientProfilingUITemplates
    {
        /// <summary>
        /// Each template is created once when the class is first used and shared afterwards; the
        /// pack URI must match the assembly name and the XAML path, or loading fails.
        /// </summary>
        public static UITemplate Diagnostics { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Diagnostics.xaml", UriKind.Absolute));
        /// <summary>
        /// Every URI follows the same pattern and differs only in the XAML file name, which must
        /// match the resource name compiled into the assembly, so a renamed XAML file needs the
        /// string here changed too.
        /// </summary>
        public static UITemplate EGB { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/EGB.xaml", UriKind.Absolute));
        public static UITemplate FrameBuffer { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/FrameBuffer.xaml", UriKind.Absolute));
        public static UITemplate FrameData { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/FrameData.xaml", UriKind.Absolute));
        public static UITemplate Gamma { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Gamma.xaml", UriKind.Absolute));
        public static UITemplate Licensing { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Licensing.xaml", UriKind.Absolute));
        public static UITemplate Logging { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Logging.xaml", UriKind.Absolute));
        public static UITemplate Options { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Options.xaml", UriKind.Absolute));
        /// <summary>
        /// Each property name matches its XAML file name, though nothing enforces this; the URI,
        /// not the property name, decides which file loads.
        /// </summary>
        public static UITemplate PositionalStability { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/PositionalStability.xaml", UriKind.Absolute));
        public static UITemplate Profiles { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Profiles.xaml", UriKind.Absolute));
        public static UITemplate Processing { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Processing.xaml", UriKind.Absolute));
        public static UITemplate SaveLoad { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/SaveLoad.xaml", UriKind.Absolute));
        public static UITemplate Statistics { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Statistics.xaml", UriKind.Absolute));
        public static UITemplate Trigger { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Trigger.xaml", UriKind.Absolute));
        /// <summary>
        /// A new template goes in as another property of this form, and its XAML has to be built
        /// into this assembly as a resource for the component path to resolve.
        /// </summary>
        public static UITemplate Ultracal { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client.Profiling;component/Templates/Ultracal.xaml", UriKind.Absolute));
    }
}
