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
    }
}
