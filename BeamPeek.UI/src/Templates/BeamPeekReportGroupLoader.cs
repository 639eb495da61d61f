/*
 * Adds the report group to the ribbon: inside a data-source page it builds a group bound to
 * BPReportViewModel, captioned "Report" with sort order 50 and rendered by the shared Report
 * template.
 */
using BeamPeek.UI.Source.Templates;
using BeamPeek.UI.ViewModels;
using EvsaLix.UI.Views;
using System.Threading.Tasks;

namespace BeamPeek.UI.Templates
{
    public class BeamPeekReportGroupLoader : RibbonUILoader 
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pb => pb.BuildGroup<BPReportViewModel>("Report", gb => gb
                .WithSortOrder(50)
                .WithCaption("Report")
                .WithTemplate(UITemplates.Report)))
            .ConfigureAwait(false);
        }
    }
}
