using System;
using EvsaLix.UI.Templating;

namespace Fenreria.Profiler.UI.Templates
{
    /// <summary>
    /// The templates of the profiler program's own groups.
    /// </summary>
    public static class ProfilerUITemplates
    {
        /// <summary>
        /// A <see cref="DataSourceTilesViewModel"/>: the data sources' tiles.
        /// </summary>
        public static UITemplate DataSources { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Profiler.UI;component/Templates/DataSources.xaml", UriKind.Absolute));

        /// <summary>
        /// A <see cref="BeamWidthBasesViewModel"/>: the beam-width bases.
        /// </summary>
        public static UITemplate BeamWidthBases { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Profiler.UI;component/Templates/BeamWidthBases.xaml", UriKind.Absolute));

        /// <summary>
        /// A <see cref="PartitionsViewModel"/>: the partitions.
        /// </summary>
        public static UITemplate Partitions { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Profiler.UI;component/Templates/Partitions.xaml", UriKind.Absolute));

        /// <summary>
        /// A <see cref="ResultsViewModel"/>: the results list.
        /// </summary>
        public static UITemplate Results { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Profiler.UI;component/Templates/Results.xaml", UriKind.Absolute));
    }
}
