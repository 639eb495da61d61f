/*
 * Fills the data source ribbon page with four groups: device selection, live playback start/stop,
 * run controls and BasisWLSettings. Each group has its own view model type, template and fixed
 * caption, in sort orders 1, 3, 4 and 5.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI;
    using EvsaLix.UI.Views;

    public class RibbonLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(async pb =>
            {
                // This group's key is a resource string while its caption is fixed text, and its
                // caption command is the content view model's ShowSourceInfoCommand.
                await pb.BuildGroup<DeviceSelectionViewModel>(SPResource.SourceInfo, gb =>
                    gb.WithSortOrder(1)
                      .WithTemplate(UITemplates.DeviceSelection)
                      .WithCaption("Data Source")
                      .ConfigureGroup(g => g.CaptionCommand = g.Content.ShowSourceInfoCommand)).ConfigureAwait(false);

                // Every group is awaited in turn, so the groups are built in the listed order.
                await pb.BuildGroup<StartStopViewModel>("StartStop", gb =>
                    gb.WithSortOrder(3)
                      .WithTemplate(UITemplates.StartStop)
                      .WithCaption("Live Playback")).ConfigureAwait(false);

                await pb.BuildGroup<RunRibbonPanelViewModel>("RunRibbonPanel", gb =>
                    gb.WithSortOrder(4)
                      .WithTemplate(UITemplates.RunRibbonPanel)
                      .WithCaption("Run")).ConfigureAwait(false);

                await pb.BuildGroup<BasisWLSettingsViewModel>("BasisWLSettings", gb =>
                    gb.WithSortOrder(5)
                      .WithTemplate(UITemplates.BasisWLSettings)
                      .WithCaption("Settings")).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
