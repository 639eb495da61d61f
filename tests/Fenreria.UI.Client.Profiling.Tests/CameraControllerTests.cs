/*
 * Exercises the camera-side controllers against the software camera of a ControllerRig. Each test
 * first connects that camera through a DataSourceController. It then builds one controller over
 * interfaces the rig looks up by key, and checks what that controller reports. The nested using
 * blocks dispose the controllers before the rig that owns the trunks. Changes that may arrive
 * later are awaited with SpinWait or ManualResetEventSlim and a timeout, so a missing change fails
 * the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// The connected camera's frame format, triggers and calibration, and the per-partition
    /// handles, through the controllers.
    /// </summary>
    public class CameraControllerTests
    {
        /// <summary>
        /// The camera's frame format.
        /// </summary>
        [Fact]
        public void The_frame_format_is_the_cameras()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            {
                // The controller reads its format through the raw data source trunk, which belongs
                // to the connected camera. 640 by 480 is the format this test expects the software
                // camera to report.
                rig.Connect(dataSource);
                using (var controller = new FrameFormatController(rig.Raw<IRawDataSource>(RawDataSourceInterfaces.IRawDataSourceTrunk)))
                {
                    Assert.Equal(640, controller.CurrentFormat.Width);
                    Assert.Equal(480, controller.CurrentFormat.Height);
                }
            }
        }

        /// <summary>
        /// Trigger in with its polarity and delay, off again, and a video trigger level.
        /// </summary>
        [Fact]
        public void Triggers_are_switched_in_and_off_and_a_video_level_is_chosen()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            {
                rig.Connect(dataSource);
                using (var controller = new TriggerController(rig.Raw<ITrigger>(RawDataSourceInterfaces.ITrigger),
                           rig.DS<IVideoTrigger>(DataSourceInterfaces.IDataSourceHW2CoreLogicTrigger)))
                {
                    var modes = new List<TriggerMode>();
                    // Disposing the subscription at the end of this block stops recording, so the
                    // video trigger below adds nothing to modes.
                    using (controller.TriggerModeChange.Subscribe(modes.Add))
                    {
                        // Half the maximum stays inside the reported range, provided the range's
                        // minimum is not above that value.
                        var delay = controller.TriggerInDelayRange.Max / 2;
                        controller.EnableTriggerIn(TriggerPolarity.Negative, delay);

                        Assert.Equal(TriggerMode.In, controller.TriggerMode);
                        Assert.Equal(TriggerMode.In, modes.Last());
                        Assert.Equal(TriggerPolarity.Negative, controller.TriggerInPolarity);
                        // Compared to 6 decimal places, because the delay comes back as a double
                        // and need not round-trip exactly.
                        Assert.Equal(delay, controller.TriggerInDelay, 6);

                        controller.DisableTrigger();
                        Assert.Equal(TriggerMode.Off, controller.TriggerMode);
                        Assert.Equal(TriggerMode.Off, modes.Last());
                    }

                    // Uses whichever level the controller lists last, so the test does not depend
                    // on the list's contents.
                    var level = controller.VideoTriggerLevels.Last();
                    controller.EnableVideoTrigger(level);
                    Assert.Equal(level, controller.VideoTriggerLevel);
                }
            }
        }

        /// <summary>
        /// A trigger mode or polarity cleared on the screen leaves later choices of each reaching
        /// the camera.
        /// </summary>
        [Fact]
        public void A_cleared_trigger_choice_does_not_stop_later_choices()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            {
                rig.Connect(dataSource);
                using (var controller = new TriggerController(rig.Raw<ITrigger>(RawDataSourceInterfaces.ITrigger),
                           rig.DS<IVideoTrigger>(DataSourceInterfaces.IDataSourceHW2CoreLogicTrigger)))
                using (var viewModel = new TriggerViewModel(controller))
                {
                    // Clearing the selection first mimics the screen emptying its choice. The
                    // assignment that follows must still get through to the camera.
                    viewModel.SelectedTriggerOption = null;
                    viewModel.SelectedTriggerOption = viewModel.TriggerOptions.Single(o => o.Option == TriggerMode.In);
                    // Polls for up to 5 seconds, because the test does not assume the view model
                    // applies the change before the assignment returns.
                    Assert.True(SpinWait.SpinUntil(() => controller.TriggerMode == TriggerMode.In, TimeSpan.FromSeconds(5)), "the mode did not reach the camera");

                    viewModel.SelectedPolarityOption = null;
                    viewModel.SelectedPolarityOption = viewModel.PolarityOptions.Single(o => o.Option == TriggerPolarity.Negative);
                    Assert.True(SpinWait.SpinUntil(() => controller.TriggerInPolarity == TriggerPolarity.Negative, TimeSpan.FromSeconds(5)), "the polarity did not reach the camera");
                }
            }
        }

        /// <summary>
        /// A calibration asks for the beam to be blocked, is forced on, and ends at 100 %.
        /// </summary>
        [Fact]
        public void Ultracal_asks_for_a_blocked_beam_and_ends_at_full_progress()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            {
                rig.Connect(dataSource);
                using (var controller = new UltracalController(rig.DS<IUltracal>(DataSourceInterfaces.IUltracal)))
                {
                    // One event marks the request to block the beam; the other marks the end of
                    // the calibration.
                    var asked = new ManualResetEventSlim();
                    var ended = new ManualResetEventSlim();
                    using (controller.RequestBlockBeam.Subscribe(_ => asked.Set()))
                    using (controller.UltracalInProcessChange.Subscribe(inProcess =>
                    {
                        // The end is counted only once a block request has been seen. An "in
                        // process: false" notification that arrives before that cannot release the
                        // wait.
                        if (!inProcess && asked.IsSet)
                            ended.Set();
                    }))
                    {
                        controller.ToggleUltracal();
                        Assert.True(asked.Wait(TimeSpan.FromSeconds(10)), "no request to block the beam");
                        ((IBeamMaker)rig.Raw<object>(RawDataSourceInterfaces.IRawDataSourceTrunk)).BeamIntensityScale = 0;
                        controller.ForceUltracal();

                        Assert.True(ended.Wait(TimeSpan.FromSeconds(20)), "the calibration did not end");
                        Assert.False(controller.IsUltracalInProcess);
                        // Progress must reach exactly 100, to 3 decimal places, once the
                        // calibration is no longer in process.
                        Assert.Equal(100, controller.UltracalProgress.Percentage, 3);
                    }
                }
            }
        }

        /// <summary>
        /// The whole frame's auto and manual apertures, cursor and result processor.
        /// </summary>
        [Fact]
        public void The_whole_frames_handles_are_found_by_partition()
        {
            using (var rig = new ControllerRig())
            using (var partitions = rig.NewPartitionsController())
            {
                // The providers take the rig as their trunk factory and the partitions controller
                // to look up partitions by name.
                var apertures = new ApertureProvider(rig, partitions);
                Assert.NotNull(apertures.GetAutoAperture());
                Assert.NotNull(apertures.GetManualAperture());
                Assert.NotNull(new CursorProvider(rig, partitions).GetCursor());
                IResultProcessorProvider processors = new ResultProcessorProvider(rig, partitions);
                Assert.NotNull(processors.GetResultProcessor());
                // A partition name that does not exist gives null rather than an exception.
                Assert.Null(apertures.GetAutoAperture("No such partition"));
            }
        }
    }
}
