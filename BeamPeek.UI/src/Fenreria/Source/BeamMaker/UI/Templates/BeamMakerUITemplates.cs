/*
 * Exposes shared UI templates, each loaded once from a XAML resource in the BeamPeek.UI assembly
 * through a WPF pack URI. Each property is created when the class is first used.
 */
using System;
using EvsaLix.UI.Templating;

namespace Fenreria.Source.BeamMaker.UI.Templates
{
    public static class BeamMakerUITemplates
    {
        public static UITemplate AutoRun { get; } =
            UITemplate.FromUri(new Uri("pack://application:,,,/BeamPeek.UI;component/Templates/AutoRun.xaml"));

        public static UITemplate CausticSimulator { get; } =
            UITemplate.FromUri(new Uri("pack://application:,,,/BeamPeek.UI;component/Templates/CausticSimulator.xaml"));
        public static UITemplate Noise { get; } =
            UITemplate.FromUri(new Uri("pack://application:,,,/BeamPeek.UI;component/Templates/Noise.xaml"));
    }
}
