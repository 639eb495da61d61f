/*
 * Adds two status bar items: device selection on the left and TempStatuses on the right, each at
 * sort order 1 on its own side.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI;
    using EvsaLix.UI.Ribbon;
    using EvsaLix.UI.Views;

    public sealed class StatusItemsLoader : RibbonUILoader
    {
        public override Task Load(IRibbonUIBuilder builder)
        {
            Task LoadLeftStatusItem() => builder.BuildStatusItem<DeviceSelectionViewModel>(
                "DeviceSelectionStatus", RibbonStatusSide.Left, b => b
                    .WithSortOrder(1)
                    .WithTemplate(UITemplates.DeviceSelection));
            
            Task LoadRightStatusItem() => builder.BuildStatusItem<TempStatusesViewModel>(
                "TempStatuses", RibbonStatusSide.Right, b => b
                    .WithSortOrder(1)
                    .WithTemplate(UITemplates.TempStatusItems));

            // Both builds start at once. The returned task completes when both have finished, and
            // faults if either one does.
            return Task.WhenAll(LoadRightStatusItem(), LoadLeftStatusItem());
        }
    }
}
