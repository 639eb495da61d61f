/*
 * Tests of caustic runs on a connected rig, each with its own rig, which is disposed at the end of
 * the test. Simulator sets the shared camera's beam before each test. MeasurePoint moves one z
 * through the run manager's states, Run starts a run and measures a series of points, and
 * FinishedRun completes a five-point run. Results are read by name from the result engine; a null
 * value means no result. WaitFor polls for the asynchronous states of capture and run. No test
 * finishes before the earlier one has disposed its rig.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common.Routers;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.CausticSimulator;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Setup;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeek.Tests
{
    /// <summary>
    /// Caustic (M²) runs through the run manager, with the caustic simulator setting the software
    /// camera's beam (noise off) at each accepted z, and what rests on a run: the next z, the z
    /// limit, point selection, reload, save and load.
    /// </summary>
    [Collection("BeamPeek trunk")]
    public class CausticRunTests
    {
        /// <summary>
        /// The simulated beam: full waist width W0 (µm) at Z0 (mm), M² at the instrument's 660 nm.
        /// </summary>
        private const double W0 = 100, Z0 = 20, M2 = 1.3;

        /// <summary>
        /// Five z positions 5 mm apart around Z0 = 20. Finishing is offered only after the fifth,
        /// and the waist is the middle point.
        /// </summary>
        private static readonly double[] Points = { 10, 15, 20, 25, 30 };

        /// <summary>
        /// The condition is checked before the clock, so a condition already true passes at once.
        /// Otherwise the test fails after about 10 s, polling every 10 ms.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        private static T Get<T>(BeamPeekRig rig, string key) => rig.ResultEngine.GetInterface<T>(key);

        /// <summary>
        /// For example, "w02" reads the IResult at "Results.w02". Its Value is null while the
        /// engine has no result, as after an aborted run.
        /// </summary>
        private static double? Value(BeamPeekRig rig, string name) => Get<IResult>(rig, "Results." + name).Value;

        /// <summary>
        /// The tolerance is a share of |expected|, 2% by default: expected 100 accepts 98 to 102. A
        /// null actual throws from Nullable.Value instead of failing the range check.
        /// </summary>
        private static void Near(double expected, double? actual, double share = 0.02)
        {
            Assert.InRange(actual.Value, expected - Math.Abs(expected) * share, expected + Math.Abs(expected) * share);
        }

        /// <summary>
        /// Every test calls this first, because earlier tests leave the shared camera changed:
        /// intensity, centroid and exposure are set back each time.
        /// </summary>
        private static ICausticSimulator Simulator(BeamPeekRig rig)
        {
            var simulator = rig.Trunk.GetInterface<ICausticSimulator>("CAUSTIC_SIMULATOR");
            simulator.Z0 = Z0;
            // The wavelength config, as the window makes it, sets the calculations to the
            // instrument's wavelength.
            simulator.Lambda = rig.Trunk.GetInterface<IWavelengthConfig>("WAVELENGTH_CONFIG").Wavelength;
            simulator.M2 = M2;
            simulator.W0 = W0;
            // With noise off, the fits can be checked against the simulated W0, Z0 and M² within
            // 2%.
            simulator.SetNoNoise();
            // The data server shares the camera between the tests: a centred beam at the exposure
            // that gives the simulator's intensity.
            simulator.Intensity = 0.85;
            simulator.CentroidX = simulator.CentroidY = 160;
            rig.SourceSelect.RawDataSourceTrunk.GetInterface<IEGB>("EGB").Exposure = 1;
            return simulator;
        }

        /// <summary>
        /// Accepts z, lets the capture stop on two good frames and accepts the frame.
        /// </summary>
        private static void MeasurePoint(BeamPeekRig rig, ICausticSimulator simulator, double z)
        {
            // The steps must run in this order: z is accepted only in the ZLocation state, and the
            // frame is accepted only once the run is reaching the position and the capture has
            // stopped as Captured.
            var runManager = Get<IBeamPeekRunManager>(rig, "RUN_MANAGER");
            var capture = Get<IFrameCapture>(rig, "FRAME_CAPTURE");
            WaitFor(() => runManager.SequenceState == RunSequenceState.ZLocation, "the z step");
            // ZLoc is set before AcceptPosition, so the frames captured after acceptance already
            // show the beam at z.
            simulator.ZLoc = z;
            Assert.True(runManager.AcceptPosition(z));
            WaitFor(() => runManager.SequenceState == RunSequenceState.ReachingPosition && capture.Status == FrameCaptureStatus.Captured, "a captured frame at " + z);
            runManager.AcceptCurrentFrame();
            Assert.Contains(z, Get<ICausticDataManager>(rig, "CAUSTIC_DATA_MANAGER").ZLocations);
        }

        private static IBeamPeekRunManager Run(BeamPeekRig rig, ICausticSimulator simulator, IEnumerable<double> points)
        {
            // Returns the manager with the run still open after the last point, so callers can
            // finish, abort or measure more points.
            var runManager = Get<IBeamPeekRunManager>(rig, "RUN_MANAGER");
            // As the window starts it.
            runManager.StartRun();
            foreach (var z in points)
                MeasurePoint(rig, simulator, z);
            return runManager;
        }

        private static void FinishedRun(BeamPeekRig rig, ICausticSimulator simulator)
        {
            // FinishRun ends a five-point run with Status already Finished; nothing waits here for
            // the run task.
            var runManager = Run(rig, simulator, Points);
            runManager.FinishRun();
            Assert.Equal(RunStatus.Finished, runManager.Status);
        }

        [Fact]
        public void A_run_of_five_points_offers_finishing_and_its_fit_recovers_the_simulated_beam()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var simulator = Simulator(rig);
                var runManager = Get<IBeamPeekRunManager>(rig, "RUN_MANAGER");
                // This overload returns a task, which is awaited below after FinishRun to check
                // that the run really ends.
                var run = runManager.StartRun(CancellationToken.None);
                foreach (var z in Points)
                {
                    // Checked before each point: finishing stays unavailable through the first
                    // four.
                    Assert.False(runManager.FinishAvailable);
                    MeasurePoint(rig, simulator, z);
                }

                Assert.True(runManager.FinishAvailable);
                runManager.FinishRun();
                Assert.True(run.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(RunStatus.Finished, runManager.Status);
                Near(W0, Value(rig, "w02"));
                // z02 gets an absolute ±0.2 mm band, narrower than 2% of 20 mm, which would be
                // ±0.4 mm.
                Assert.InRange(Value(rig, "z02").Value, Z0 - 0.2, Z0 + 0.2);
                Near(M2, Value(rig, "bpM2"));
                // The simulator's Theta divided by 1000 is what theta02 is compared with, so the
                // two differ in scale by a factor of 1000.
                Near(simulator.Theta / 1000, Value(rig, "theta02"));
            }
        }

        /// <summary>
        /// Aborting, or finishing before five points (an abort too), drops the points and the fit.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_run_aborted_or_finished_too_early_ends_without_its_points_or_fit(bool finish)
        {
            using (var rig = BeamPeekRig.Connected())
            {
                // Four points, one short of what finishing needs.
                var runManager = Run(rig, Simulator(rig), Points.Take(4));
                // A fit already exists during the run, so the null check further down shows that
                // abort or early finish removes it.
                Assert.NotNull(Value(rig, "w02"));
                Assert.False(runManager.FinishAvailable);

                if (finish)
                    runManager.FinishRun();
                else
                    runManager.AbortRun();

                // Both paths land in Ready, with no points and no fit left.
                Assert.Equal(RunStatus.Ready, runManager.Status);
                Assert.Empty(Get<ICausticDataManager>(rig, "CAUSTIC_DATA_MANAGER").ZLocations);
                Assert.Null(Value(rig, "w02"));
            }
        }

        /// <summary>
        /// The analyzer's flags while a capture runs on: too bright, too faint, a beam too wide
        /// for its aperture, a beam at the edge, frames before the exposure has settled.
        /// </summary>
        [Fact]
        public void Frame_quality_is_judged_on_every_captured_frame()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var simulator = Simulator(rig);
                simulator.ZLoc = Z0;
                var analyzer = Get<IBeamPeekFrameAnalyzer>(rig, "FRAME_ANALYZER");
                var seen = new List<FrameStatus>();
                // The capture reports statuses on another thread, hence the locks on seen both
                // here and in the assertions.
                var router = new FrameAnalyzerChangeRouter();
                router.FrameStatusChange += s => { lock (seen) seen.Add(((IBeamPeekFrameAnalyzer)s).Status); };
                analyzer.AddCallback(router);
                var capture = Get<IFrameCapture>(rig, "FRAME_CAPTURE");
                capture.StartContinousCapture();
                try
                {
                    // Each flag is awaited in turn, so the checks depend on the last setting: 0.85
                    // gives OK, 1.5 Saturated, 0.3 Underfilled.
                    WaitFor(() => analyzer.Status == FrameStatus.OK, "a good frame");
                    simulator.Intensity = 1.5;
                    WaitFor(() => analyzer.Status == FrameStatus.Saturated, "a saturated frame");
                    simulator.Intensity = 0.3;
                    WaitFor(() => analyzer.Status == FrameStatus.Underfilled, "an underfilled frame");

                    // The exposure loop brightens the beam; its frames are not judged good
                    // before it has settled.
                    lock (seen) seen.Clear();
                    // Toggling the auto exposure loop starts it. Statuses are cleared first, so
                    // the NoAutoX check looks only at frames from after the start.
                    rig.DataSource.GetInterface<IAutoX>("AUTOX").ToggleStart();
                    WaitFor(() => analyzer.Status == FrameStatus.OK, "a good frame at the new exposure");
                    // HasFlag is used because NoAutoX can come combined with other flags on the
                    // same frame.
                    lock (seen) Assert.Contains(seen, s => s.HasFlag(FrameStatus.NoAutoX));

                    // A waist of 450 against the usual 100 is what trips ApertureTooBig.
                    simulator.W0 = 450;
                    WaitFor(() => analyzer.Status == FrameStatus.ApertureTooBig, "a beam too wide");
                    simulator.W0 = W0;
                    // Moving the centre from 160 to 20, with W0 restored, isolates the edge flag.
                    simulator.CentroidX = 20;
                    WaitFor(() => analyzer.Status == FrameStatus.ApertureOutsideFrame, "a beam at the edge");
                }
                finally
                {
                    // Stopped in finally, so a timeout does not leave continuous capture running
                    // while the rig is disposed.
                    capture.Stop();
                }
            }
        }

        [Fact]
        public void The_next_z_and_the_z_limit_follow_the_run_and_its_fit()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var simulator = Simulator(rig);
                var zGenerator = Get<IZGenerator>(rig, "Z_GENERATOR");
                var damage = Get<IDamageCalculator>(rig, "DAMAGE_CALCULATOR");
                // Before any point the suggestion is 40; after one point at z = 10 it becomes 30.
                Assert.Equal(40, zGenerator.ZRecomendation);

                var runManager = Run(rig, simulator, Points.Take(1));
                Assert.Equal(30, zGenerator.ZRecomendation);
                foreach (var z in Points.Skip(1))
                    MeasurePoint(rig, simulator, z);
                runManager.FinishRun();

                // Five points: a third of the Rayleigh length past the waist.
                Assert.Equal(Math.Round(Value(rig, "rayleigh").Value / 3 + Value(rig, "z02").Value, 1), zGenerator.ZRecomendation, 6);
                // With power null, both comparisons below are false and the offset is -5.
                var power = Value(rig, "powerEnergyTotal_PE_");
                // For example, z02 = 20 with power 50 gives ZLimit 10; power 2 or 400 gives 15.
                Assert.Equal(Value(rig, "z02").Value + (power > 5 && power < 300 ? -10 : -5), damage.ZLimit, 6);
            }
        }

        [Fact]
        public void Points_are_selected_reloaded_after_a_wavelength_change_and_cleared()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var simulator = Simulator(rig);
                var data = Get<ICausticDataManager>(rig, "CAUSTIC_DATA_MANAGER");
                FinishedRun(rig, simulator);

                // The point selector shows the point nearest the waist.
                Assert.Equal(Z0, Value(rig, "zlocation"));
                Assert.True(data.SelectCausticData(10));
                Assert.Equal(10, Value(rig, "zlocation"));
                Near(simulator.Theta * 10 / Math.Sin(Math.Atan(simulator.Theta * 10 / W0)) , Value(rig, "BeamWidth") * 3.45);
                // Only measured z values can be selected; 12 is rejected and leaves 10 selected.
                Assert.False(data.SelectCausticData(12));

                // A new wavelength refits the kept points instead of dropping them.
                rig.Trunk.GetInterface<IWavelengthConfig>("WAVELENGTH_CONFIG").Wavelength = 1050;
                Assert.Equal(Points, data.ZLocations);
                // M² scales with 660/1050: 1.3 × 660 / 1050 ≈ 0.817.
                Near(M2 * 660 / 1050, Value(rig, "bpM2"));

                data.ClearCausticData();
                Assert.Empty(data.ZLocations);
                Assert.Null(Value(rig, "w02"));
            }
        }

        [Fact]
        public void A_saved_run_loads_back_with_its_points_fit_and_instrument()
        {
            // The temp file exists empty before Save overwrites it. The finally block deletes it
            // whether the test passes or fails.
            var path = Path.GetTempFileName();
            try
            {
                using (var rig = BeamPeekRig.Connected())
                {
                    var saveLoad = rig.Trunk.GetInterface<IBeamPeekSaveLoad>("SAVE_LOAD");
                    var data = Get<ICausticDataManager>(rig, "CAUSTIC_DATA_MANAGER");
                    FinishedRun(rig, Simulator(rig));
                    // A finished run counts as unsaved until Save succeeds.
                    Assert.True(saveLoad.HasUnsavedData);

                    saveLoad.Save(path);
                    Assert.Equal(BPSaveLoadStatus.SaveSucceeded, saveLoad.Status);
                    Assert.False(saveLoad.HasUnsavedData);
                    // Discarding empties the points, so everything asserted after Load comes from
                    // the file.
                    saveLoad.DiscardUnsavedData();
                    Assert.Empty(data.ZLocations);

                    saveLoad.Load(path);

                    Assert.Equal(BPSaveLoadStatus.LoadingSucceeded, saveLoad.Status);
                    Assert.Equal(Points, data.ZLocations);
                    Near(W0, Value(rig, "w02"));
                    Near(M2, Value(rig, "bpM2"));
                    // The instrument info is read back from the file along with the points and the
                    // fit.
                    Assert.Equal("000000", saveLoad.LoadedBPInfo.SN);
                    Assert.Equal(Z0, Value(rig, "zlocation"));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void A_file_of_another_application_is_not_loaded()
        {
            var path = Path.GetTempFileName();
            try
            {
                // A setup file written straight through the persister, with only an application
                // name and an empty result-engine section.
                var persister = new Persister(null);
                persister.Set(path);
                persister.WriteSetup(new PersistentStateDictionary { ["ApplicationName"] = ApplicationTypes.CurveFit, ["RESULT_ENGINE"] = new PersistentStateDictionary() });
                using (var rig = BeamPeekRig.Connected())
                {
                    var saveLoad = rig.Trunk.GetInterface<IBeamPeekSaveLoad>("SAVE_LOAD");

                    saveLoad.Load(path);

                    // Another application's name is refused before anything is loaded.
                    Assert.Equal(BPSaveLoadStatus.LoadingUnsupportedSetup, saveLoad.Status);
                    // The refused load leaves the instrument connected.
                    Assert.NotNull(rig.Connector.ConnectedDevice);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
