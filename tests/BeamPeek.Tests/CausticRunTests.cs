using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Interfaces.CausticSimulator;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeek.Tests
{
    /// <summary>
    /// Caustic (M²) runs through the run manager, with the caustic simulator setting the software
    /// camera's beam at each accepted z.
    /// </summary>
    [Collection("BeamPeek trunk")]
    public class CausticRunTests
    {
        /// <summary>
        /// The simulated beam: full waist width W0 (µm) at Z0 (mm), M² at the instrument's 660 nm.
        /// </summary>
        private const double W0 = 100, Z0 = 20, M2 = 1.3;

        internal static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        internal static ICausticSimulator Simulator(BeamPeekRig rig)
        {
            var simulator = rig.Trunk.GetInterface<ICausticSimulator>("CAUSTIC_SIMULATOR");
            simulator.Z0 = Z0;
            // The wavelength config, as the window makes it, sets the calculations to the
            // instrument's wavelength.
            simulator.Lambda = rig.Trunk.GetInterface<IWavelengthConfig>("WAVELENGTH_CONFIG").Wavelength;
            simulator.M2 = M2;
            simulator.W0 = W0;
            simulator.SetNoNoise();
            return simulator;
        }

        /// <summary>
        /// Accepts z, lets the capture stop on two good frames and accepts the frame.
        /// </summary>
        internal static void MeasurePoint(BeamPeekRig rig, ICausticSimulator simulator, double z)
        {
            var runManager = rig.ResultEngine.GetInterface<IBeamPeekRunManager>("RUN_MANAGER");
            var capture = rig.ResultEngine.GetInterface<IFrameCapture>("FRAME_CAPTURE");
            WaitFor(() => runManager.SequenceState == RunSequenceState.ZLocation, "the z step");
            simulator.ZLoc = z;
            Assert.True(runManager.AcceptPosition(z));
            WaitFor(() => runManager.SequenceState == RunSequenceState.ReachingPosition && capture.Status == FrameCaptureStatus.Captured, "a captured frame at " + z);
            runManager.AcceptCurrentFrame();
            Assert.Contains(z, rig.ResultEngine.GetInterface<ICausticDataManager>("CAUSTIC_DATA_MANAGER").ZLocations);
        }

        [Fact]
        public void A_run_of_five_points_offers_finishing_and_its_fit_recovers_the_simulated_beam()
        {
            using (var rig = BeamPeekRig.Connected())
            using (var cancel = new CancellationTokenSource())
            {
                var simulator = Simulator(rig);
                var runManager = rig.ResultEngine.GetInterface<IBeamPeekRunManager>("RUN_MANAGER");
                var run = runManager.StartRun(cancel.Token);
                foreach (var z in new[] { 10.0, 15, 20, 25, 30 })
                {
                    Assert.False(runManager.FinishAvailable);
                    MeasurePoint(rig, simulator, z);
                }

                Assert.True(runManager.FinishAvailable);
                runManager.FinishRun();
                Assert.True(run.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(RunStatus.Finished, runManager.Status);
                double Value(string name) => rig.ResultEngine.GetInterface<IResult>("Results." + name).Value.Value;
                Assert.InRange(Value("w02"), W0 * 0.95, W0 * 1.05);
                Assert.InRange(Value("z02"), Z0 - 0.5, Z0 + 0.5);
                Assert.InRange(Value("bpM2"), M2 * 0.95, M2 * 1.05);
                Assert.InRange(Value("theta02"), simulator.Theta / 1000 * 0.95, simulator.Theta / 1000 * 1.05);
            }
        }
    }
}
