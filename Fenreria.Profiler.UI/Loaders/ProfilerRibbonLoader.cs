/*
 * Adds eight groups to the data source page, awaiting each build before starting the next. Their
 * sort orders, 10 to 17, place them after the data sources' tile group (1) and the selected
 * camera's exposure, gamma and trigger groups (2 to 4), which the other ribbon loaders add.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Views;
using Fenreria.Profiler.UI.Templates;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.Profiler.UI.Loaders
{
    /// <summary>
    /// The data source page's groups every camera has: frame buffer, frame data, processing,
    /// statistics, logging, Ultracal, the beam-width basis and the partitions.
    /// </summary>
    public class ProfilerRibbonLoader : RibbonUILoader
    {
        /// <summary>
        /// The returned task completes only when the page build's callback has awaited all eight
        /// group builds, so the page is whole when Load finishes.
        /// </summary>
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(async pb =>
            {
                // ConfigureAwait(false) lets each continuation run off the captured context, so
                // the group builds don't have to return to the UI thread between steps.
                await pb.BuildGroup<FrameBufferViewModel>("FrameBuffer", gb => gb
                    .WithSortOrder(10)
                    .WithCaption("Frame Buffer")
                    .WithTemplate(ClientProfilingUITemplates.FrameBuffer)).ConfigureAwait(false);
                await pb.BuildGroup<FrameDataViewModel>("FrameData", gb => gb
                    .WithSortOrder(11)
                    .WithCaption("Frame Data")
                    .WithTemplate(ClientProfilingUITemplates.FrameData)).ConfigureAwait(false);
                await pb.BuildGroup<ProcessingViewModel>("Processing", gb => gb
                    .WithSortOrder(12)
                    .WithCaption("Processing")
                    .WithTemplate(ClientProfilingUITemplates.Processing)).ConfigureAwait(false);
                await pb.BuildGroup<StatisticsViewModel>("Statistics", gb => gb
                    .WithSortOrder(13)
                    .WithCaption("Statistics")
                    .WithTemplate(ClientProfilingUITemplates.Statistics)).ConfigureAwait(false);
                await pb.BuildGroup<LoggingViewModel>("Logging", gb => gb
                    .WithSortOrder(14)
                    .WithCaption("Logging")
                    .WithTemplate(ClientProfilingUITemplates.Logging)).ConfigureAwait(false);
                await pb.BuildGroup<UltracalViewModel>("Ultracal", gb => gb
                    .WithSortOrder(15)
                    .WithCaption("Ultracal")
                    .WithTemplate(ClientProfilingUITemplates.Ultracal)).ConfigureAwait(false);
                // The beam-width group's view model is registered as a singleton. Its constructor
                // asks for the full-aperture beam width result before it makes its bases, and the
                // knife edge and percent clip configurers read the settings that result produces.
                // Unlike the groups above, this group and the partitions group take their
                // templates from ProfilerUITemplates.
                await pb.BuildGroup<BeamWidthBasesViewModel>("BeamWidthBases", gb => gb
                    .WithSortOrder(16)
                    .WithCaption("Beam Width")
                    .WithTemplate(ProfilerUITemplates.BeamWidthBases)).ConfigureAwait(false);
                // Also a singleton registration: it adds its partition view models and follows the
                // partitions controller from the moment it is first made.
                await pb.BuildGroup<PartitionsViewModel>("Partitions", gb => gb
                    .WithSortOrder(17)
                    .WithCaption("Partitions")
                    .WithTemplate(ProfilerUITemplates.Partitions)).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
