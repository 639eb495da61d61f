/*
 * Exposes the Charts XAML template, created once during static initialization from a pack URI in
 * the UI assembly.
 */
namespace EvsaLix.UI.Templates
{
    using EvsaLix.UI.Templating;

    using System;

    public static class ClientProfilingUITemplates
    {
        public static UITemplate Charts { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/EvsaLix.UI;component/Templates/Charts.xaml", UriKind.Absolute));
    }
}
