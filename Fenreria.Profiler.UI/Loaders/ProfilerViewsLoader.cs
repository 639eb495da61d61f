/*
 * Builds the Displays group on the views page and, inside that group's configuration callback, the
 * four workspaces that have toggles in it. Each toggle is bound to its workspace's content. After
 * the whole group is built, the licensing workspace is built on its own, without a toggle.
 */
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using Fenreria.Profiler.UI.Templates;
using Fenreria.UI.Client.Charts;
using Fenreria.UI.Client.PositionalStability;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.Profiler.UI.Loaders
{
    /// <summary>
    /// The workspaces: the results list, the strip charts (a result dragged from the list onto
    /// them is charted), the positional stability map and the line profiles, with their toggles in
    /// the Displays group of the views page, and the licence, shown while the camera is
    /// unlicensed.
    /// </summary>
    public class ProfilerViewsLoader : RibbonUILoader
    {
        /// <summary>
        /// The licensing workspace is built only after the Displays group and its four workspaces
        /// have finished building.
        /// </summary>
        public override async Task Load(IRibbonUIBuilder builder)
        {
            // The workspaces are built inside ConfigureGroup because each one adds its toggle to
            // gvm.Content, the group's own view model, which exists only once the group is being
            // configured.
            await builder.BuildWithViewsPage(pb => pb.BuildGroup<DisplayToggleViewModel>("DisplayToggleGroup", gb => gb
                .WithCaption("Displays")
                .WithTemplate(EvsaLix.UI.Templates.ClientUITemplates.DisplayToggle)
                .WithSortOrder(1)
                .ConfigureGroup(async gvm =>
                {
                    // Each workspace gets a different toggle id and letter. RememberVisibility
                    // passes the workspace's setting path to the app settings persister's
                    // Subscribe, and SynchronizeVisibility is set on every workspace.
                    await builder.BuildWorkspace<ResultsViewModel>("ResultsWorkspace", wb => wb
                        .WithCaption("Results")
                        .WithTemplate(ProfilerUITemplates.Results)
                        .ConfigureWorkspace(vm => gvm.Content.AddToggle("ResultsToggle", "Results", vm.Content, null, "R"))
                        .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                        .SynchronizeVisibility()).ConfigureAwait(false);
                    // Both the charts template and the display toggle template are qualified with
                    // the EvsaLix namespace. This picks EvsaLix's ClientProfilingUITemplates and
                    // ClientUITemplates over the Fenreria.UI.Client.Templates class of the same
                    // name that is imported here.
                    await builder.BuildWorkspace<ProfilerChartsViewModel>("ChartsWorkspace", wb => wb
                        .WithCaption("Charts")
                        .WithTemplate(EvsaLix.UI.Templates.ClientProfilingUITemplates.Charts)
                        .ConfigureWorkspace(vm => gvm.Content.AddToggle("ChartsToggle", "Charts", vm.Content, null, "C"))
                        .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                        .SynchronizeVisibility()).ConfigureAwait(false);
                    // Made by the graph as a concrete type (unregistered, as its WPF base would
                    // load with the composition).
                    await builder.BuildWorkspace<PositionalStabilityViewModel<IPositionalStabilityAdapter>>("PositionalStabilityWorkspace", wb => wb
                        .WithCaption("Positional Stability")
                        .WithTemplate(ClientProfilingUITemplates.PositionalStability)
                        .ConfigureWorkspace(vm => gvm.Content.AddToggle("PositionalStabilityToggle", "Positional Stability", vm.Content, null, "S"))
                        .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                        .SynchronizeVisibility()).ConfigureAwait(false);
                    // The composition's initializer gives this view model two line-profile series
                    // through the cursor: a red one for the row and a blue one for the column.
                    await builder.BuildWorkspace<ProfilesViewModel>("ProfilesWorkspace", wb => wb
                        .WithCaption("Profiles")
                        .WithTemplate(ClientProfilingUITemplates.Profiles)
                        .ConfigureWorkspace(vm => gvm.Content.AddToggle("ProfilesToggle", "Profiles", vm.Content, null, "P"))
                        .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                        .SynchronizeVisibility()).ConfigureAwait(false);
                }))).ConfigureAwait(false);

            // This workspace has no toggle and no RememberVisibility, so SynchronizeVisibility
            // alone controls whether it shows. Its caption comes from the SPResource string rather
            // than a literal.
            await builder.BuildWorkspace<LicensingViewModel>("LicensingWorkspace", wb => wb
                .WithCaption(SPResource.CameraLicense)
                .WithTemplate(ClientProfilingUITemplates.Licensing)
                .SynchronizeVisibility()).ConfigureAwait(false);
        }
    }
}
