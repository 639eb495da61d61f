using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.UI.ProfileDisplay;
using EvsaLix.UI.Results;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// A line profile on the chart, with the beam width along its axis (BeamWidthX or BeamWidthY)
    /// in the beam-width units while it is subscribed.
    /// </summary>
    public class LineProfileSeries : ProfileSeries
    {
        private readonly ITranslatedResultListener _beamWidth;

        public LineProfileSeries(LineProfileDisplayAdapter profileDisplayAdapter, IResultDisplayProvider resultDisplayProvider)
            : base(profileDisplayAdapter.Name, profileDisplayAdapter.Name, profileDisplayAdapter)
        {
            _beamWidth = resultDisplayProvider.GetTranslatedListener(new ResultIdentifier("BeamWidth" + profileDisplayAdapter.Name).ForFullAperture(), false)
                                              .DisposeWith(this);
        }

        public override string BeamWidthAsString => $"{_beamWidth.GetFormattedValue()} {_beamWidth.Units}";

        protected override Task AddSubscriptions()
        {
            _beamWidth.Enable();
            return Task.CompletedTask;
        }

        protected override Task RemoveSubscriptions()
        {
            _beamWidth.Disable();
            return Task.CompletedTask;
        }
    }
}
