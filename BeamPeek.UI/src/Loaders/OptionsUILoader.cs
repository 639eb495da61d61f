/*
 * Adds two groups to the options backstage tab, colour theme and window layout, both shown with
 * the shared options template.
 */
namespace BeamPeek.UI.Loaders
{
    using System.Threading.Tasks;

    using EvsaLix.UI;
    using EvsaLix.UI.Templates;
    using EvsaLix.UI.ViewModels;
    using EvsaLix.UI.Views;

    public class OptionsUILoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithOptionsBackstageTab(async tb =>
            {
                // Sort orders 1 and 2 fix the display order. Each group is awaited before the next
                // one is built.
                await tb.BuildGroup<ThemeOptionsGroupViewModel>("ThemeOptions", gb =>
                    gb.WithCaption(SPResource.ColorTheme)
                      .WithSortOrder(1)
                      .WithTemplate(ClientUITemplates.Options)).ConfigureAwait(false);

                await tb.BuildGroup<DockLayoutOptionsViewModel>("LayoutOptions", gb =>
                    gb.WithCaption(SPResource.WindowLayout)
                      .WithSortOrder(2)
                      .WithTemplate(ClientUITemplates.Options)).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
