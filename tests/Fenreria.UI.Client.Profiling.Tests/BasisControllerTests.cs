using System;
using System.Collections.Generic;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// The beam-width basis chosen and configured through the configurers reaches the result
    /// engine's settings as the calculations know it (knife edge as the programmable knife edge,
    /// percent clip as the programmable smallest aperture), and the notifier tells the basis in use.
    /// </summary>
    public class BasisControllerTests
    {
        [Fact]
        public void A_basis_is_chosen_and_configured_for_the_calculations()
        {
            using (var rig = new ControllerRig())
            {
                var settings = rig.Engine<IManageProgrammableSettings>(ResultEngineInterfaces.IManageProgrammableSettings);
                // The engine builds its calculations, which give their settings' defaults, on the
                // first request for a result, as the results display makes at start.
                Assert.NotNull(rig.ResultEngineTrunk.GetInterfaceX("ResultCurrentValue.BeamWidthX.Full Frame"));
                var factory = new BasisConfigurerFactory(settings);
                using (var notifier = new BeamWidthBasisNotifier(settings))
                using (var knifeEdge = (KnifeEdgeBasisConfigurer)factory.GetConfigurer(BeamWidthBasisType.KnifeEdge))
                using (var smallestAperture = (PercentClipBasisConfigurer)factory.GetConfigurer(BeamWidthBasisType.PercentClip))
                {
                    var told = new List<BeamWidthBasisType>();
                    notifier.CurrentBasisChange.Subscribe(told.Add);

                    knifeEdge.Configure(new KnifeEdgeConfiguration(20, 1.5));
                    knifeEdge.Enable();

                    Assert.True(knifeEdge.IsEnabled);
                    Assert.False(smallestAperture.IsEnabled);
                    Assert.Equal(new KnifeEdgeConfiguration(20, 1.5), knifeEdge.CurrentConfiguration);
                    Assert.Equal(BeamWidthBasisType.KnifeEdge, notifier.CurrentBasis);
                    Assert.Equal(BeamWidthBasisType.KnifeEdgeProgrammable, settings.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString())[BeamWidthBasisSettings.BeamWidth.ToString()]);
                    Assert.Equal(0.2, settings.GetSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString())[KnifeEdgeSettings.CLIP.ToString()]);

                    smallestAperture.Configure(new PercentClip(13.5));
                    smallestAperture.Enable();

                    Assert.True(smallestAperture.IsEnabled);
                    Assert.False(knifeEdge.IsEnabled);
                    Assert.Equal(13.5, smallestAperture.CurrentClip.Percent, 9);
                    Assert.Equal(BeamWidthBasisType.SmallestAperture, settings.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString())[BeamWidthBasisSettings.BeamWidth.ToString()]);
                    Assert.Contains(BeamWidthBasisType.PercentClip, told);
                }
            }
        }
    }
}
