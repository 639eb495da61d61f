/*
 * Adds one Displays group to the views page, then builds three workspaces inside that group's
 * configure callback: the 2D beam display, the 3D carousel and the caustic display. Each
 * workspace's configure callback adds a toggle for its own view model to the group's view model,
 * so a workspace's toggle can exist only once the group is configured. Each workspace also ties
 * its visibility to an app-settings entry at the path the builder passes in, and keeps that
 * visibility synchronized.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.Images;
    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI.Templates;
    using EvsaLix.UI.ViewModels;
    using EvsaLix.UI.Views;

    using Properties;

    /// <summary>
    /// Adds the 2D beam display, the 3D carousel and the caustic display as workspaces, with their
    /// toggles in the Displays group of the views page.
    /// </summary>
    public sealed class BeamDisplayLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            // The group's view model type is DisplayToggleViewModel, and its Content is where the
            // toggles below are added.
            await builder.BuildWithViewsPage(pb => pb.BuildGroup<DisplayToggleViewModel>("DisplayToggleGroup", gb =>
            {
                gb.WithCaption("Displays")
                  .WithTemplate(ClientUITemplates.DisplayToggle)
                  .WithSortOrder(1)
                  .ConfigureGroup(async gvm =>
                  {
                      // The workspaces are built here because the toggle calls need gvm, which
                      // exists only inside this callback. The three builds are awaited one after
                      // another, not in parallel. The same resource supplies both the workspace
                      // caption and its toggle label, so the two always match.
                      await builder.BuildWorkspace<BeamDisplay2DViewModel>("BeamDisplay2DWorkspace", wb => wb
                          .WithCaption(Resources.BeamDisplay2DCaption)
                          .WithTemplate(UITemplates.BeamDisplay2D)
                          .ConfigureWorkspace(vm => gvm.Content.AddToggle("BeamDisplay2DToggle",
                                                                               Resources.BeamDisplay2DCaption, vm.Content,
                                                                               RunIcons.RealTimePlay, "2"))
                          .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                          .SynchronizeVisibility()).ConfigureAwait(false);

                      // Built the same way as the 2D workspace, but with the carousel template and
                      // the run-mode icon.
                      await builder.BuildWorkspace<BeamDisplay3DViewModel>("BeamDisplay3DWorkspace", wb => wb
                          .WithCaption(Resources.BeamDisplay3DCaption)
                          .WithTemplate(UITemplates.Carousel3D)
                          .ConfigureWorkspace(vm => gvm.Content.AddToggle("BeamDisplay3DToggle",
                                                                               Resources.BeamDisplay3DCaption, vm.Content,
                                                                               RunIcons.RunMode, "3"))
                          .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                          .SynchronizeVisibility()).ConfigureAwait(false);

                      // Built the same way again, with Resources.CausticDisplay serving as both
                      // the workspace caption and the toggle label.
                      await builder.BuildWorkspace<CausticDisplayViewModel>("CausticDisplayWorkspace", wb => wb
                          .WithCaption(Resources.CausticDisplay)
                          .WithTemplate(UITemplates.CausticDisplay)
                          .ConfigureWorkspace(vm => gvm.Content.AddToggle("CausticDisplayToggle",
                                                                               Resources.CausticDisplay, vm.Content,
                                                                               RunIcons.RunInfo, "C"))
                          .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                          .SynchronizeVisibility()).ConfigureAwait(false);
                  });
            })).ConfigureAwait(false);
        }
    }
}
