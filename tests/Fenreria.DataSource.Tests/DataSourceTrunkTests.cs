/*
 * Exercises the data-source trunk through DataSourceRig on the software camera: finding and
 * selecting sources, falling back to the parent for unknown keys, ordering frame computers by
 * priority, stopping a run from inside a computer, write protection in the frame buffer, and auto
 * exposure. Each test builds and disposes its own rig. The Collection attribute makes xUnit run
 * these tests one at a time with every other class in the same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BeamPeek.DataSource;
using BeamPeekHardware;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.DataSource.Tests
{
    /// <summary>
    /// The data-source trunk with the data server stand-in and the software camera. One class, so
    /// the tests share the in-process data server one at a time (with every class of the collection).
    /// </summary>
    [Collection("Data server")]
    public class DataSourceTrunkTests
    {
        [Fact]
        public void The_camera_the_instrument_simulator_names_is_found_and_connects_while_an_unknown_one_fails()
        {
            using (var rig = new DataSourceRig())
            {
                // A source matches if its serial number contains the simulator's camera serial or
                // its name equals it exactly.
                var cameraSN = new SimulatorInfo().CameraSerial;
                var found = rig.Trunk.GetInterface<IDataSourceFinder>("DS_FINDER").EnumerateDataSources()
                    .Where(x => x.SerialNumber.Contains(cameraSN) || x.DataSourceName.Equals(cameraSN)).ToList();
                Assert.Single(found);

                var failed = false;
                var router = new DataSourceChangeRouter();
                router.DSChangeFailed += s => failed = true;
                rig.SourceSelect.AddCallback(router);
                // The finder did not list this source, so selecting it must raise DSChangeFailed
                // and leave no source selected.
                rig.SourceSelect.SelectDataSource(new DSInfo("SP932U", "0000"));
                Assert.True(failed);
                Assert.Null(rig.SourceSelect.DataSourceInfo);

                rig.SourceSelect.SelectDataSource(found[0]);
                // The selection keeps the very object that was passed, not a copy.
                Assert.Same(found[0], rig.SourceSelect.DataSourceInfo);
                Assert.True(rig.Camera.GetInterface<IRawDataSource>("RAW_DATA_SOURCE").IsOnline);
                // Connecting leaves the source stopped; only Start runs it.
                Assert.Equal(DataSourceStatus.Stopped, rig.Source.Status);
            }
        }

        [Fact]
        public void Keys_the_trunk_does_not_know_go_to_the_parent_trunk()
        {
            using (var rig = new DataSourceRig())
            {
                // A bare object is enough, because only its identity is checked.
                var errorLog = new object();
                rig.Parent.AddInterfaceX("ERROR_LOG", errorLog);

                Assert.Same(errorLog, rig.Trunk.GetInterfaceX("ERROR_LOG"));
                // A key that neither trunk holds gives null rather than throwing.
                Assert.Null(rig.Trunk.GetInterfaceX("RESULT_ENGINE"));
                // One object serves both the CAPTURE and START_STOP_SOURCE keys.
                Assert.Same(rig.Trunk.GetInterfaceX("CAPTURE"), rig.Trunk.GetInterfaceX("START_STOP_SOURCE"));
            }
        }

        [Fact]
        public void Frame_computers_compute_each_frame_by_priority_and_one_can_stop_the_frames()
        {
            using (var rig = new DataSourceRig())
            {
                rig.SelectBeamMaker();
                var log = new List<string>();
                // The computers are added as Medium, Immediate, Custom1, which is not priority
                // order, so the log shows the order the trunk computes them in.
                var last = new Recorder(FrameComputingPriority.Medium, log);
                var first = new Recorder(FrameComputingPriority.Immediate, log);
                // This computer stops the frames while it computes; Medium still runs after it for
                // the same frame.
                var middle = new Recorder(FrameComputingPriority.Custom1, log) { OnCompute = () => rig.Computers.StopFrames() };
                foreach (var computer in new[] { last, first, middle })
                    rig.Computers.AddFrameComputer(computer);

                var stopped = rig.WhenStopped();
                rig.Source.Start();

                Assert.True(stopped.Wait(TimeSpan.FromSeconds(5)));
                // Exactly three entries, with no "without frame" suffix: one frame, each computer
                // once, in priority order.
                Assert.Equal(new[] { "Immediate", "Custom1", "Medium" }, log);
                Assert.Equal(DataSourceStatus.Stopped, rig.Source.Status);
            }
        }

        [Fact]
        public void Write_protected_frames_stay_while_new_frames_roll_through_the_free_slots()
        {
            using (var rig = new DataSourceRig())
            {
                rig.SelectBeamMaker();
                var kept = rig.Capture(1).Single();
                // Protection is switched on with the first frame in slot 1, and one slot is added
                // for the frames that follow.
                rig.Buffer.WriteProtectOn = true;
                rig.Buffer.NumFrames += 1;

                var later = rig.Capture(3);

                // Slot numbers start at 1; only the slot holding the first frame is protected.
                Assert.Equal(new[] { 1 }, rig.Buffer.WriteProtectList);
                Assert.Equal(kept.SequenceID, rig.Buffer.GetFrame(1).SequenceID);
                // All three later frames land in the one free slot, slot 2.
                Assert.All(later, f => Assert.Same(rig.Buffer.GetFrame(2), f.Frame));

                // Clearing protection and going back to one slot lets the next frame take slot 1.
                rig.Buffer.WriteProtectAllOn = false;
                rig.Buffer.NumFrames = 1;
                Assert.Same(rig.Buffer.GetFrame(1), rig.Capture(1).Single().Frame);
                Assert.Empty(rig.Buffer.WriteProtectList);
            }
        }

        [Fact]
        public void Auto_exposure_runs_the_exposure_calculator_until_the_peak_sits_in_its_window()
        {
            using (var rig = new DataSourceRig())
            {
                // The exposure calculator is registered on the trunk before the source is
                // selected.
                rig.Trunk.AddInterfaceX("EG_CALCULATOR", new BPExposureCalculator(rig.Trunk));
                rig.SelectBeamMaker();
                rig.Camera.GetInterface<IEGB>("EGB").Exposure = 10;
                var autoX = rig.Trunk.GetInterface<IAutoX>("AUTOX");
                // Armed before the auto exposure starts, so the wait catches its stop.
                var stopped = rig.WhenStopped();

                autoX.AutoXEnabled = true;
                autoX.ToggleStart();

                Assert.True(stopped.Wait(TimeSpan.FromSeconds(10)), "auto exposure did not finish");
                Assert.False(autoX.AutoXOn);
                var frame = rig.Capture(1).Single();
                // InRange is inclusive at both ends of the calculator's window.
                Assert.InRange(frame.Peak, BPExposureCalculator.MIN_RANGE, BPExposureCalculator.MAX_RANGE);
                Assert.Equal(ProcessingStatus.Done, frame.AutoX);
            }
        }
    }
}
