/*
 * Drives the client's controllers against the profiler trunk supplied by ControllerRig and checks
 * what reaches the trunk's interfaces and what the controllers' observables report. Each test
 * nests its using blocks, so controllers and view models are disposed before the rig that owns the
 * trunk. Tests that capture connect the software camera through the rig and run a fixed number of
 * frames with rig.Run, then check the state left behind. The logging tests write into a temporary
 * folder that is removed in a finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Composition;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.UI.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// The client's jobs through its controllers on the profiler trunk with the software camera.
    /// </summary>
    public class ControllerJobTests
    {
        /// <summary>
        /// List the cameras, connect one, see it selected and online, disconnect.
        /// </summary>
        [Fact]
        public void A_data_source_is_listed_connected_and_disconnected()
        {
            // Disposed last, after the controller built from it.
            using (var rig = new ControllerRig())
            using (var controller = rig.NewDataSourceController())
            {
                // Records every selection in order, so Last gives the most recent.
                var selected = new List<IDSInfo>();
                using (controller.DataSourceSelected.Subscribe(selected.Add))
                {
                    // Connect hands back the source it selected, so the assertions below can
                    // compare against it.
                    var source = rig.Connect(controller);

                    Assert.Contains(source, controller.AvailableDataSources);
                    Assert.Equal(source, controller.CurrentDataSource);
                    Assert.Equal(source, selected.Last());
                    Assert.NotNull(controller.RawDataSourceTrunk);
                    // Online only after the raw camera trunk is available.
                    Assert.True(controller.CurrentDataSourceOnline);

                    // Null serves as the disconnect request here.
                    controller.ConnectToDataSource(null);

                    Assert.Null(controller.CurrentDataSource);
                    // Subscribers learn of the disconnection as a null selection.
                    Assert.Null(selected.Last());
                }
            }
        }

        /// <summary>
        /// The caption attachment, before the shell gives it a window, leaves the camera's
        /// selection to be told to the parts that follow it.
        /// </summary>
        [Fact]
        public void A_caption_attachment_without_a_window_leaves_the_selection_to_the_others()
        {
            // The attachment is created without a window and disposed before the controller it
            // watches.
            using (var rig = new ControllerRig())
            using (var controller = rig.NewDataSourceController())
            using (new DataSourceCaptionWindowAttachment(controller))
            {
                // Both events are recorded, to show that neither is cut off by the attachment.
                var selecting = new List<IDSInfo>();
                var selected = new List<IDSInfo>();
                using (controller.DataSourceSelecting.Subscribe(selecting.Add))
                using (controller.DataSourceSelected.Subscribe(selected.Add))
                {
                    var source = rig.Connect(controller);

                    // The attachment lets the selecting event through to the other subscribers as
                    // well as the selected event.
                    Assert.Contains(source, selecting);
                    Assert.Contains(source, selected);
                }
            }
        }

        /// <summary>
        /// A capture of a number of frames, its status, the buffer and its locks.
        /// </summary>
        [Fact]
        public void A_capture_runs_its_frames_into_the_buffer_which_can_be_locked()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            {
                // The camera must be connected before the capture controller can run frames.
                rig.Connect(dataSource);
                using (var capture = rig.NewFrameCaptureController())
                {
                    var statuses = new List<DataSourceStatus>();
                    // Statuses are recorded only for the duration of the run.
                    using (dataSource.CurrentDataSourceStatusChange.Subscribe(statuses.Add))
                    {
                        // The buffer holds 4 frames while 6 are run, so the capture count and the
                        // buffer size are checked separately.
                        capture.FrameBufferSize = 4;
                        rig.Run(dataSource, capture, 6);
                    }

                    Assert.Contains(DataSourceStatus.Running, statuses);
                    Assert.False(capture.IsCapturing);
                    // The count follows every frame run (6), not the number the buffer kept.
                    Assert.Equal(6, capture.FrameCaptureCount.Value);
                    Assert.Equal(4, capture.FrameBufferSize);
                    Assert.True(capture.BufferHasData);
                    Assert.True(capture.GetFrameFromBuffer(capture.CurrentFrameNumber).HasData);

                    // Lock all covers the 4 buffered frames, numbered from 1.
                    capture.LockAllFrames();
                    Assert.Equal(new[] { 1, 2, 3, 4 }, capture.LockedFrames);
                    // Unlocking frame 2 removes only that number and keeps the rest in order.
                    capture.UnlockFrame(2);
                    Assert.Equal(new[] { 1, 3, 4 }, capture.LockedFrames);
                }
            }
        }

        /// <summary>
        /// The frame data screen on the buffer's empty frame: nothing to export, but a TIFF can
        /// be imported into it.
        /// </summary>
        [Fact]
        public void An_empty_buffered_frame_takes_an_import_but_has_nothing_to_export()
        {
            using (var rig = new ControllerRig())
            using (var capture = rig.NewFrameCaptureController())
            {
                // A unique temporary file name keeps this settings store from sharing state with
                // other runs.
                var settings = new PersisterSelector(new JsonAppSettings(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")), new StateBroadcaster());
                var frameData = new FrameDataViewModel(capture, settings);
                // Each flag starts opposite to its expected value, so the asserts pass only if
                // CanExecute actually publishes.
                bool canImport = false, canExport = true;
                frameData.ImportFromTiffCommand.CanExecute.Subscribe(c => canImport = c);
                frameData.ExportToTiffCommand.CanExecute.Subscribe(c => canExport = c);

                // No camera is connected, so the buffer's current frame is empty.
                Assert.False(capture.GetFrameFromBuffer(capture.CurrentFrameNumber).HasData);
                Assert.True(canImport);
                Assert.False(canExport);
            }
        }

        /// <summary>
        /// Averaging on and off; a change made while processing is off is put back to 1.
        /// </summary>
        [Fact]
        public void Averaging_is_set_on_the_processor_and_reset_when_disabled()
        {
            using (var rig = new ControllerRig())
            {
                // The processor comes straight from the data source trunk, so the test can read
                // the values the controller writes.
                var processor = rig.DS<IProcessor>(DataSourceInterfaces.IDSProcessorTrunk);
                using (var controller = new FrameProcessingController(processor))
                {
                    controller.EnableFrameAveraging(new FrameCount(4));
                    Assert.Equal(4, processor.FrameAverageCount);
                    Assert.Equal(4, controller.FrameAveragingCount.Value);

                    // Disabling averaging sets the processor's count back to 1, not to the
                    // previous value.
                    controller.DisableFrameAveraging();
                    Assert.Equal(1, processor.FrameAverageCount);

                    // With processing off, a summing count set on the processor directly reads
                    // back as 1 at once, since the controller puts it back.
                    controller.DisableFrameProcessing();
                    processor.FrameSummingCount = 3;
                    Assert.Equal(1, processor.FrameSummingCount);
                }
            }
        }

        /// <summary>
        /// Exposure, gain, black level and gamma of the connected camera.
        /// </summary>
        [Fact]
        public void Exposure_gain_black_level_and_gamma_are_set_and_followed()
        {
            using (var rig = new ControllerRig())
            using (var dataSource = rig.NewDataSourceController())
            {
                rig.Connect(dataSource);
                // Exposure, gain and black level come from the raw camera trunk, which exists only
                // after the connect above.
                var egb = rig.Raw<IEGB>(RawDataSourceInterfaces.IEGB);
                using (var controller = new EGBController(egb, rig.DS<IConsumer>(DataSourceInterfaces.IHandleIncoming), rig))
                using (var gamma = new GammaController(rig.Raw<IRawDataSource>(RawDataSourceInterfaces.IRawDataSourceTrunk)))
                {
                    var exposures = new List<double>();
                    using (controller.ExposureChange.Subscribe(exposures.Add))
                    {
                        // The middle of the reported range is valid whatever limits the camera
                        // gives.
                        var exposure = (controller.ExposureRange.Min + controller.ExposureRange.Max) / 2;
                        controller.Exposure = exposure;
                        controller.Gain = controller.GainRange.Min;
                        controller.BlackLevel = controller.BlackLevelRange.Max;

                        // Floating values are compared to six decimal places; black level is
                        // compared exactly.
                        Assert.Equal(exposure, egb.Exposure, 6);
                        Assert.Equal(exposure, exposures.Last(), 6);
                        Assert.Equal(controller.GainRange.Min, egb.Gain, 6);
                        Assert.Equal(controller.BlackLevelRange.Max, egb.Blacklevel);
                    }

                    // Gamma goes through its own controller on the raw data source, outside the
                    // exposure controller.
                    gamma.ChangeGamma(0.5);
                    Assert.Equal(0.5, gamma.Gamma, 6);
                }
            }
        }

        /// <summary>
        /// The statistics mode and its frame count, and a reset.
        /// </summary>
        [Fact]
        public void Statistics_run_over_a_frame_count_and_reset()
        {
            using (var rig = new ControllerRig())
            {
                var statistic = rig.Engine<IMasterStatistic>(ResultEngineInterfaces.IMasterStatistic);
                using (var controller = new StatisticsController(statistic))
                {
                    int resets = 0;
                    using (controller.StatisticsReset.Subscribe(_ => resets++))
                    {
                        // Sets the engine to count frames, with a count of 10.
                        controller.EnableFrameCount(10);
                        Assert.Equal(10, controller.FrameCount);
                        // The controller reports whatever mode the engine now holds.
                        Assert.Equal(statistic.Mode, controller.CurrentMode);
                        Assert.Equal(10, statistic.FrameCount);

                        controller.ResetStatistics();
                        // Asks only for at least one reset notice, not exactly one.
                        Assert.True(resets > 0);
                    }
                }
            }
        }

        /// <summary>
        /// The statistics screen opened on an engine in continuous mode shows that mode and sends
        /// the engine no mode of its own.
        /// </summary>
        [Fact]
        public void The_statistics_screen_takes_the_engines_mode_and_sends_no_default()
        {
            using (var rig = new ControllerRig())
            using (var controller = new StatisticsController(rig.Engine<IMasterStatistic>(ResultEngineInterfaces.IMasterStatistic)))
            {
                // The engine is put in continuous mode before the screen exists, so the screen
                // opens on an existing mode.
                controller.EnableContinuous();
                // Subscribed before the view model is built, so any mode the screen sends while
                // starting is recorded.
                var modes = new List<StatisticMode>();
                using (controller.CurrentModeChange.Subscribe(modes.Add))
                using (var viewModel = new StatisticsViewModel(controller))
                {
                    // Polls for up to five seconds until the screen shows the engine's mode.
                    Assert.True(SpinWait.SpinUntil(() => viewModel.SelectedMode?.Option == StatisticMode.Continuous, TimeSpan.FromSeconds(5)), "the screen did not take the engine's mode");
                    // Gives a late mode change time to arrive before the check that Frames was
                    // never sent.
                    Thread.Sleep(300);

                    Assert.DoesNotContain(StatisticMode.Frames, modes);
                    Assert.Equal(StatisticMode.Continuous, controller.CurrentMode);
                }
            }
        }

        /// <summary>
        /// A partition created, renamed, activated and removed.
        /// </summary>
        [Fact]
        public void Partitions_are_created_renamed_activated_and_removed()
        {
            using (var rig = new ControllerRig())
            using (var controller = rig.NewPartitionsController())
            {
                var added = new List<IPartitionProxy>();
                var removed = new List<IPartitionProxy>();
                using (controller.PartitionAdded.Subscribe(added.Add))
                using (controller.PartitionRemoved.Subscribe(removed.Add))
                {
                    // The new partition must appear both in the list and in the added
                    // notifications.
                    var partition = controller.CreateNewPartition("Left");
                    Assert.Contains(partition, controller.Partitions);
                    Assert.Contains(partition, added);

                    controller.RenamePartition(partition, "Right");
                    // The lookup by the new name returns the same instance, so renaming keeps the
                    // partition object.
                    Assert.Same(partition, controller.GetPartitionByName("Right"));

                    controller.ActivatePartition(partition);
                    Assert.Same(partition, controller.ActivePartition);

                    // The removed notice carries the same instance that was added.
                    controller.RemovePartition(partition);
                    Assert.DoesNotContain(partition, controller.Partitions);
                    Assert.Contains(partition, removed);
                }
            }
        }

        /// <summary>
        /// A log of a number of frames written while the camera captures.
        /// </summary>
        [Fact]
        public void A_log_of_frames_is_written_during_a_capture()
        {
            // A Guid in "N" format (32 hex digits, no hyphens) keeps the folder unique per run.
            var folder = Path.Combine(Path.GetTempPath(), "ClientLog" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var rig = new ControllerRig())
                using (var dataSource = rig.NewDataSourceController())
                {
                    rig.Connect(dataSource);
                    using (var capture = rig.NewFrameCaptureController())
                    using (var partitions = rig.NewPartitionsController())
                    using (var logging = new LoggingController(rig.Log<ILogger>(LoggerInterfaces.LoggerTrunk), rig.Log<ILoggerSubscription>(LoggerInterfaces.IPipeLoggerSubscriptionTrunkLabel),
                               rig.Log<IPartitionLogger>(LoggerInterfaces.IPartitionLoggerTrunkLabel), dataSource, partitions))
                    {
                        var file = Path.Combine(folder, "run.csv");
                        var progress = new List<float>();
                        // All partitions are enabled, so the whole frame is logged.
                        logging.EnableAllPartitions();
                        // Asks for 3 frames; progress values are collected, errors are swallowed
                        // so they cannot throw from the subscription, and the subscription ends
                        // once the run returns.
                        using (logging.EnableLogging(3, new LogConfiguration(file, OverwriteMode.OverwriteAlways, false, LogType.Results)).Subscribe(progress.Add, _ => { }))
                        {
                            // The run of 5 frames exceeds the 3 logged, so the log stops by itself
                            // and the extra frames add no rows.
                            rig.Run(dataSource, capture, 5);
                        }

                        // A header and a row for each of the 3 frames of the whole frame.
                        Assert.Equal(4, File.ReadAllLines(file).Length);
                        // Progress starts at zero before any frame is logged.
                        Assert.Equal(0f, progress.First());
                        Assert.False(logging.IsLogging);
                    }
                }
            }
            finally
            {
                // Deletes the folder and the log inside it even when an assert fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A log of frames whose capture stops before it has them all ends its progress, as the
        /// run cannot be resumed.
        /// </summary>
        [Fact]
        public void A_frame_log_stopped_before_its_end_closes_its_progress()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ClientLog" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var rig = new ControllerRig())
                using (var dataSource = rig.NewDataSourceController())
                {
                    rig.Connect(dataSource);
                    using (var capture = rig.NewFrameCaptureController())
                    using (var partitions = rig.NewPartitionsController())
                    using (var logging = new LoggingController(rig.Log<ILogger>(LoggerInterfaces.LoggerTrunk), rig.Log<ILoggerSubscription>(LoggerInterfaces.IPipeLoggerSubscriptionTrunkLabel),
                               rig.Log<IPartitionLogger>(LoggerInterfaces.IPartitionLoggerTrunkLabel), dataSource, partitions))
                    {
                        // Set only by the progress observable's completion.
                        var completed = false;
                        logging.EnableAllPartitions();
                        // Asks for 1000 frames while only 3 are captured, so the log cannot reach
                        // its count.
                        using (logging.EnableLogging(1000, new LogConfiguration(Path.Combine(folder, "run.csv"), OverwriteMode.OverwriteAlways, false, LogType.Results)).Subscribe(_ => { }, _ => { }, () => completed = true))
                        {
                            rig.Run(dataSource, capture, 3);

                            // Waits up to five seconds for the progress to complete once the
                            // capture has stopped.
                            Assert.True(SpinWait.SpinUntil(() => completed, TimeSpan.FromSeconds(5)), "the progress did not end");
                            // Logging is off once its progress has ended.
                            Assert.False(logging.IsLogging);
                        }
                    }
                }
            }
            finally
            {
                // Removes the folder recursively, whether or not the test passed.
                Directory.Delete(folder, true);
            }
        }
    }
}
