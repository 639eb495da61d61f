using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;
using Fenreria.UI.Client.ViewModels;
using ReactiveUI;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// The beam-width bases the basis configurer factory makes, each with its settings (percent
    /// clip, knife edge); enabling one configures it and makes it the engine's basis.
    /// </summary>
    public class BeamWidthBasesViewModel : ViewModelBase
    {
        public BeamWidthBasesViewModel(IBasisConfigurerFactory basisConfigurerFactory, IResultsProvider resultsProvider)
        {
            if (basisConfigurerFactory == null)
            {
                throw new ArgumentNullException(nameof(basisConfigurerFactory));
            }

            // The engine makes its calculations, which give the knife edge's and percent clip's
            // settings the configurers read, on the first request for a result; the profiler's
            // window asks for none before its groups are built.
            resultsProvider.GetResult(ResultNames.BeamWidth.ForFullAperture(), false);

            Bases = new[]
            {
                new BasisViewModel(basisConfigurerFactory.GetConfigurer(BeamWidthBasisType.ISOD4Sigma), "D4σ (ISO)", true),
                new BasisViewModel(basisConfigurerFactory.GetConfigurer(BeamWidthBasisType.GaussianBoundingBox), "Gaussian bounding box", false),
                new BasisViewModel(basisConfigurerFactory.GetConfigurer(BeamWidthBasisType.PercentOfMaximum), "% of maximum", false),
                new BasisViewModel(basisConfigurerFactory.GetConfigurer(BeamWidthBasisType.PercentAboveMaximum), "% above maximum", false),
                new PercentClipViewModel((IPercentClipBasisConfigurer)basisConfigurerFactory.GetConfigurer(BeamWidthBasisType.PercentClip), "Percent clip", false),
                new KnifeEdgeBasisViewModel((IKnifeEdgeBasisConfigurer)basisConfigurerFactory.GetConfigurer(BeamWidthBasisType.KnifeEdge), "Knife edge", false),
            };
            foreach (var basis in Bases)
            {
                basis.DisposeWith(this);
            }

            EnableCommand = ReactiveCommand.CreateFromTask<BasisViewModel>(basis => Task.Run(basis.Enable)).DisposeWith(this);
        }

        public IReadOnlyList<BasisViewModel> Bases { get; }

        public ReactiveCommand<BasisViewModel, Unit> EnableCommand { get; }
    }
}
