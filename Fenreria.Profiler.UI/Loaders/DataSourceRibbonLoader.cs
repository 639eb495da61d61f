using System.Threading.Tasks;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Profiler.UI.Loaders;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;

// Loaded by the data source UI builder for every camera once it is selected (and locked while it
// is unlicensed): its exposure, gain and black level, gamma and trigger.
[assembly: DataSourceUILoader(typeof(DataSourceRibbonLoader), typeof(IRawDataSource))]

namespace Fenreria.Profiler.UI.Loaders
{
    /// <summary>
    /// The data source page's groups of the selected camera: exposure, gain and black level,
    /// gamma and trigger (their view models live as long as the camera is selected).
    /// </summary>
    public class DataSourceRibbonLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(async pb =>
            {
                await pb.BuildGroup<EGBViewModel>("EGB", gb => gb
                    .WithSortOrder(2)
                    .WithCaption("Exposure")
                    .WithTemplate(ClientProfilingUITemplates.EGB)).ConfigureAwait(false);
                await pb.BuildGroup<GammaViewModel>("Gamma", gb => gb
                    .WithSortOrder(3)
                    .WithCaption("Gamma")
                    .WithTemplate(ClientProfilingUITemplates.Gamma)).ConfigureAwait(false);
                await pb.BuildGroup<TriggerViewModel>("Trigger", gb => gb
                    .WithSortOrder(4)
                    .WithCaption("Trigger")
                    .WithTemplate(ClientProfilingUITemplates.Trigger)).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
