namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI.Views;

    using Fenreria.Source.BeamMaker.UI.Templates;

    /// <summary>
    /// Adds the caustic simulator group (the simulated beam of a BeamMaker source) to the data
    /// source page; it shows only while the view model is visible, that is while the source is a
    /// BeamMaker.
    /// </summary>
    public sealed class CausticSimulatorGroupLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            var viewModel = builder.BuildViewModel<CausticSimulatorViewModel>();
            await builder.BuildWithDataSourcePage(pb => pb.BuildGroup<CausticSimulatorViewModel>("CausticSimulator", gb => gb
                .WithSortOrder(6)
                .WithCaption("Caustic Simulator")
                .WithTemplate(BeamMakerUITemplates.CausticSimulator)
                .TriggerVisibility(viewModel.VisibleChange))).ConfigureAwait(false);
        }
    }
}
