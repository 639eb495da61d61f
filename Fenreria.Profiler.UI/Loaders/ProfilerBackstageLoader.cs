using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.Profiler.UI.Loaders
{
    /// <summary>
    /// The backstage: the data and setup files (open, save, save as, recent files), the frame
    /// export options and the console service's diagnostics; the routed commands of the data and
    /// setup files (the data open prompt's, the setup save at close) run the view models' commands.
    /// </summary>
    public class ProfilerBackstageLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(DataCommands.OpenData, builder.BuildViewModel<DataPersistenceViewModel>().OpenCommand)));
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(DataCommands.PlayBackFile, builder.BuildViewModel<DataPlaybackViewModel>().OpenCommand)));
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(SetupCommands.SaveSetup, builder.BuildViewModel<SetupPersistenceViewModel>().SaveAsCommand)));

            await builder.BuildWithRecentFilesBackstageTab(async tb =>
            {
                await tb.BuildGroup<DataPersistenceViewModel>("DataFiles", gb => gb
                    .WithSortOrder(1)
                    .WithCaption("Data")
                    .WithTemplate(ClientProfilingUITemplates.SaveLoad)).ConfigureAwait(false);
                await tb.BuildGroup<SetupPersistenceViewModel>("SetupFiles", gb => gb
                    .WithSortOrder(2)
                    .WithCaption("Setup")
                    .WithTemplate(ClientProfilingUITemplates.SaveLoad)).ConfigureAwait(false);
            }).ConfigureAwait(false);

            await builder.BuildWithOptionsBackstageTab(async tb =>
            {
                await tb.BuildGroup<FrameExportOptionsViewModel>("FrameExportOptions", gb => gb
                    .WithSortOrder(1)
                    .WithCaption("Frame Export")
                    .WithTemplate(ClientProfilingUITemplates.Options)).ConfigureAwait(false);
                await tb.BuildGroup<ConsoleServiceDiagnosticsViewModel>("Diagnostics", gb => gb
                    .WithSortOrder(2)
                    .WithCaption("Console Service")
                    .WithTemplate(ClientProfilingUITemplates.Diagnostics)).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
