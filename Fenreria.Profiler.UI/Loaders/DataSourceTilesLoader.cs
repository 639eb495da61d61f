using System.Threading.Tasks;
using EvsaLix.UI.Views;
using Fenreria.Profiler.UI.Templates;

namespace Fenreria.Profiler.UI.Loaders
{
    /// <summary>
    /// The data source page's first group: a tile for each available data source, which
    /// connects or disconnects it.
    /// </summary>
    public class DataSourceTilesLoader : RibbonUILoader
    {
        public override Task Load(IRibbonUIBuilder builder)
        {
            return builder.BuildWithDataSourcePage(pb => pb.BuildGroup<DataSourceTilesViewModel>("DataSources", gb => gb
                .WithSortOrder(1)
                .WithCaption("Data Sources")
                .WithTemplate(ProfilerUITemplates.DataSources)));
        }
    }
}
