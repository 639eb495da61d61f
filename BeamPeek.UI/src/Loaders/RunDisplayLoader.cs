/*
 * Builds the run workspace and a toggle for it on the views page. PreLoad must create the shared
 * RunViewModel before Load runs, because Load passes it to the workspace and reads and writes its
 * IsWorkspaceVisible; DisposeAsync releases it. The workspace is built inside the group's
 * configuration callback so that the toggle can be added to that group's content.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;
    using BeamPeek.UI.Images;
    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;
    using EvsaLix.UI;
    using EvsaLix.UI.Templates;
    using EvsaLix.UI.ViewModels;
    using EvsaLix.UI.Views;
    using Properties;

    public class RunDisplayLoader : RibbonUILoader
    {
        /// <summary>
        /// Null until PreLoad runs; after that it is shared by the workspace and the visibility
        /// sync, and released on disposal.
        /// </summary>
        private RunViewModel _runViewModel;

        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithViewsPage(pb => pb.BuildGroup<DisplayToggleViewModel>("RunGroup", gb =>
            {
                gb.WithCaption(Resources.RunWorkspaceCaption)
                  .WithSortOrder(2)
                  .WithTemplate(ClientUITemplates.DisplayToggle);
                return gb.ConfigureGroup(async gvm =>
                {
                    await builder.BuildWorkspace("RunWorkspace", _runViewModel, wb => wb
                        .WithCaption(Resources.RunWorkspaceCaption)
                        .WithTemplate(UITemplates.RunWorkspace)
                        .ConfigureWorkspace(vm =>
                        {
                            vm.AllowHiding = false;
                            // The toggle writes IsWorkspaceVisible and follows
                            // WorkspaceVisibleChange, so the toggle and the workspace state stay
                            // in step.
                            gvm.Content.AddToggle("RunWizardToggle", "RunSteps", v => vm.Content.IsWorkspaceVisible = v,
                                                  vm.Content.WorkspaceVisibleChange, RunIcons.Run, "W");
                        })
                        .SynchronizeVisibility(_runViewModel.WorkspaceVisibleChange,
                                               () => _runViewModel.IsWorkspaceVisible,
                                               v => _runViewModel.IsWorkspaceVisible = v)).ConfigureAwait(false);
                });
            })).ConfigureAwait(false);
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            // Building the view model here, before Load, ensures it exists when the workspace and
            // its visibility delegates are set up.
            _runViewModel = builder.BuildViewModel<RunViewModel>();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a disposing call releases the view model; a non-disposing call returns a default,
        /// completed value task.
        /// </summary>
        protected override ValueTask DisposeAsync(bool disposing) => disposing
            ? _runViewModel.DisposeAsync()
            : default;
    }
}
