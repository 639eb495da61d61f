namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using BeamPeek.UI.Source.Templates;
    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI.Views;

    using Properties;

    /// <summary>
    /// Adds the About group (program name, user manual, service address) to the options backstage
    /// tab.
    /// </summary>
    public sealed class HelpUILoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithOptionsBackstageTab(tb => tb.BuildGroup<ApplicationViewModel>("About", gb => gb
                .WithCaption(Resources.BeamPeekTM)
                .WithSortOrder(3)
                .WithTemplate(UITemplates.About))).ConfigureAwait(false);
        }
    }
}
