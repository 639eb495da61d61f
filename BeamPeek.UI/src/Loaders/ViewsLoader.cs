/*
 * Adds a Data group with a results toggle to the views page, and builds the results workspace from
 * that group's configuration callback. The workspace's visibility is remembered through the app
 * settings persister and kept in sync with the toggle. PreLoad also creates a ResultsViewModel,
 * which is held so DisposeAsync can release it.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI;
    using EvsaLix.UI.Icons;
    using EvsaLix.UI.Views;

    using EvsaLix.UI.ViewModels;
    using EvsaLix.UI.Templates;

    public sealed class ViewsLoader : RibbonUILoader
    {
        /// <summary>
        /// Created in PreLoad and released in DisposeAsync.
        /// </summary>
        private ResultsViewModel _resultsViewModel;

        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithViewsPage(pb => pb.BuildGroup<DisplayToggleViewModel>("DataToggleGroup", gb =>
            {
                gb.WithCaption(SPResource.Data)
                  .WithTemplate(ClientUITemplates.DisplayToggle)
                  .WithSortOrder(2)
                  .ConfigureGroup(async gvm =>
                  {
                      // This toggle receives the workspace content view model itself, whereas the
                      // run toggle takes a setter and a change stream. RememberVisibility keeps
                      // the visible state under a path subscribed in the app settings.
                      await builder.BuildWorkspace<ResultsViewModel>("ResultsWorkspace", wb => wb
                          .WithCaption(SPResource.Results)
                          .WithTemplate(UITemplates.Results)
                          .ConfigureWorkspace(vm => gvm.Content.AddToggle("ResultsToggle",
                                                                               SPResource.Results, vm.Content,
                                                                               DataIcons.Results, "R"))
                          .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                          .SynchronizeVisibility()).ConfigureAwait(false);
                  });
            })).ConfigureAwait(false);
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            // Runs before Load, so the field is set by the time disposal may need it.
            _resultsViewModel = builder.BuildViewModel<ResultsViewModel>();
            return Task.CompletedTask;
        }

        protected override async ValueTask DisposeAsync(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // A non-disposing call returns early above; otherwise DisposeAsync is called through
            // ViewModelBase and awaited.
            await ((ViewModelBase)_resultsViewModel).DisposeAsync().ConfigureAwait(false);
        }
    }
}
