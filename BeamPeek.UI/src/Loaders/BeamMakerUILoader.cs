namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI.Views;

    using Fenreria.Source.BeamMaker.UI.Templates;

    /// <summary>
    /// Adds the BeamMaker noise group (distribution, signal to noise and DC offset of the
    /// simulated camera) to the data source page, shown with the caustic simulator.
    /// </summary>
    public sealed class BeamMakerUILoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            var viewModel = builder.BuildViewModel<CausticSimulatorViewModel>();
            await builder.BuildWithDataSourcePage(pb => pb.BuildGroup<CausticSimulatorViewModel>("BeamMakerNoise", gb => gb
                .WithSortOrder(7)
                .WithCaption("Noise")
                .WithTemplate(BeamMakerUITemplates.Noise)
                .TriggerVisibility(viewModel.VisibleChange))).ConfigureAwait(false);
        }
    }
}
