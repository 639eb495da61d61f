/*
 * Wires file opening and saving into the backstage around a single persistence view model. That
 * view model backs the accelerators, the Open and Save buttons, and a recent files group. The
 * buttons name routed data commands, and each accelerator's RoutedCommandSink pairs one of those
 * commands with a view model command. The recent files group appears only while the list has
 * entries, and it hides the backstage when a file begins opening.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI;
    using EvsaLix.UI.Icons;
    using EvsaLix.UI.ViewModels;
    using EvsaLix.UI.Views;

    public class PersistenceBackstageLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            BeamPeekDataPersistenceViewModel dataVm = builder.BuildViewModel<BeamPeekDataPersistenceViewModel>();

            // SaveData and SaveDataAs both sink into SaveAsCommand, so plain save and save-as run
            // the same command. Only SaveDataAs gets an explicit Shift+Control+S gesture here.
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(DataCommands.SaveData, dataVm.SaveAsCommand)));
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(DataCommands.SaveDataAs, dataVm.SaveAsCommand), "Shift+Control+S"));
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(DataCommands.OpenData, dataVm.OpenCommand)));

            // Sort orders 1 and 3 put Open ahead of Save, and the Save button issues SaveDataAs.
            await builder.BuildBackstageButtonItem("Open", b => b
                .WithCommand(DataCommands.OpenData)
                .WithCaption(SPResource.Open)
                .WithVector(FileIcons.FolderOpen)
                .WithSortOrder(1)).ConfigureAwait(false);

            await builder.BuildBackstageButtonItem("SaveAs", b => b
                .WithCommand(DataCommands.SaveDataAs)
                .WithCaption(SPResource.Save)
                .WithVector(ContentIcons.Save)
                .WithSortOrder(3)).ConfigureAwait(false);

            await builder.BuildWithRecentFilesBackstageTab(async tb =>
            {
                await tb.BuildGroup("RecentDataFiles", dataVm, gb => gb
                    .WithSortOrder(1)
                    .WithCaption(SPResource.RecentDataFiles)
                    .WithTemplate(UITemplates.Persistence)
                    .ConfigureContent(vm =>
                    {
                        // StartWith supplies the current count, so visibility is correct before
                        // any change is seen. For example, an empty list yields false at once, and
                        // the first added file turns it true.
                        gb.TriggerVisibility(vm.RecentFiles.ObserveReadOnlyCount()
                                               .StartWith(vm.RecentFiles.Count)
                                               .Select(c => c > 0));
                        // Each FileOpening signal becomes Unit because only the fact that a file
                        // is opening matters for hiding the backstage.
                        gb.TriggerHideBackstage(vm.FileOpening.Select(_ => Unit.Default));
                    })).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
