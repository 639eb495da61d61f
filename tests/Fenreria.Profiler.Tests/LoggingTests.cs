/*
 * Checks the logger trunk as the client drives it. One test runs a results log for a fixed number
 * of frames that stops the source itself, and covers overwrite and append. The other checks that a
 * 3D image log with no 3D view reports an error until it is acknowledged. Each test builds a fresh
 * rig and takes the logger, subscription and partition logger from the logger trunk by string
 * keys. xUnit creates one instance per test, so the constructor and Dispose give each test its own
 * temporary folder and delete it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// Logging through the logger's trunk as the client sets it up.
    /// </summary>
    [Collection("Profiler trunk")]
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format (32 hex digits, no hyphens) gives each instance its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ProfilerLog" + Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Passing true deletes the folder recursively, so log files written inside it go with
            // it.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A run of three frames writes a header and a row per frame and logged partition, with
        /// the partition's results, and stops the source; an overwrite once starts the file anew
        /// and is then cleared, so the next run appends.
        /// </summary>
        [Fact]
        public void A_run_of_frames_logs_a_row_per_frame_and_partition()
        {
            using (var rig = new ProfilerRig())
            {
                rig.ConnectBeamMaker();
                var trunk = rig.Trunk.GetInterface<ISupportGetInterfaceX>(LoggerInterfaces.ILoggerTrunk.ToString());
                var logger = trunk.GetInterface<ILogger>(LoggerInterfaces.LoggerTrunk.ToString());
                var subscription = trunk.GetInterface<ILoggerSubscription>(LoggerInterfaces.IPipeLoggerSubscriptionTrunkLabel.ToString());
                var partitions = trunk.GetInterface<IPartitionLogger>(LoggerInterfaces.IPartitionLoggerTrunkLabel.ToString());
                var manager = rig.ResultEngine.GetInterface<IPartitionManager>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel.ToString());
                // The partition is the left 320×480 of a 640×480 frame, at offset 0,0.
                var left = manager.GetOrCreatePartition("Left half", 640, 480, 320, 480, 0, 0);
                int updates = 0;
                var router = new LoggerSubscriptionRouter();
                // Counts subscription updates; one per logged frame is expected, so three.
                router.LogSubscriptionUpdate += _ => updates++;
                subscription.AddCallback(router);
                var file = Path.Combine(_folder, "run.csv");

                // Logging both the full frame and the left partition gives two rows per frame.
                partitions.LogPartition(MasterFrameName.Total.ToString(), true);
                partitions.LogPartition(left.Id, true);
                // NumFrames mode with a count of 3 and StopRun set makes the logger stop the
                // source after three frames, which RunUntilStopped waits for.
                subscription.LogMode = LogSubscriptionModes.NumFrames;
                subscription.NumFrames = 3;
                subscription.StopRun = true;
                logger.ResultsFileName = file;
                logger.ResultsLoggingOn = true;
                RunUntilStopped(rig);

                var lines = File.ReadAllLines(file);
                var header = lines[0].Split(',');
                Assert.Equal(new[] { "Time", "Frame", "Partition" }, header.Take(3));
                // Seven lines are one header plus 3 frames × 2 partitions.
                Assert.Equal(7, lines.Length);
                // Within a frame, Full Frame comes before Left half; the partition name is the
                // third column.
                Assert.Equal(new[] { "Full Frame", "Left half" }, lines.Skip(1).Take(2).Select(l => l.Split(',')[2]));
                // The centroid column is found by its header name rather than by a fixed index.
                int centroid = Array.IndexOf(header, "centroidX");
                // The still, centred beam on a 640-wide frame has its centroid at 319.5, midway
                // between pixels 0 and 639; precision 1 compares to one decimal place.
                Assert.Equal(319.5, double.Parse(lines[1].Split(',')[centroid], CultureInfo.InvariantCulture), 1);
                // The left half sees only the beam's left side, so its centroid lies left of
                // centre.
                Assert.InRange(double.Parse(lines[2].Split(',')[centroid], CultureInfo.InvariantCulture), 250, 319.5);
                Assert.Equal(3, updates);
                // A remainder of 0 means no frames are left to log in the subscription.
                Assert.Equal(0U, subscription.Remainder);

                // Overwrite starts the file anew on the next run, and ClearOverwrite clears the
                // flag afterwards, so only that one run overwrites.
                logger.Overwrite = true;
                logger.ClearOverwrite = true;
                RunUntilStopped(rig);
                // Still 7 lines, so the file was replaced, not appended to.
                Assert.Equal(7, File.ReadAllLines(file).Length);
                Assert.False(logger.Overwrite);

                RunUntilStopped(rig);
                // 13 lines are the earlier 7 plus 6 rows; an append writes no second header.
                Assert.Equal(13, File.ReadAllLines(file).Length);
            }
        }

        /// <summary>
        /// There is no 3D view to log: the logger says so and waits to have it acknowledged.
        /// </summary>
        [Fact]
        public void A_log_that_cannot_be_written_is_told_as_an_error()
        {
            using (var rig = new ProfilerRig())
            {
                rig.ConnectBeamMaker();
                var trunk = rig.Trunk.GetInterface<ISupportGetInterfaceX>(LoggerInterfaces.ILoggerTrunk.ToString());
                var logger = trunk.GetInterface<ILogger>(LoggerInterfaces.LoggerTrunk.ToString());
                // The event lets the test block with a timeout until the error is reported.
                var erred = new ManualResetEventSlim();
                var router = new LoggerRouter();
                router.LoggingErred += s => erred.Set();
                logger.AddCallback(router);
                // The target is inside the temporary folder, so anything written there is deleted
                // with it.
                logger.Image3DFileName = Path.Combine(_folder, "view");
                logger.Image3DLoggingOn = true;

                rig.Run(2);

                Assert.True(erred.Wait(TimeSpan.FromSeconds(5)));
                // The status stays NoImage until the error is acknowledged.
                Assert.Equal(LogStatus.NoImage, logger.Status);
                // AllowReceive acknowledges the error and brings the status back to OK.
                logger.AllowReceive();
                Assert.Equal(LogStatus.OK, logger.Status);
            }
        }

        /// <summary>
        /// Starts the source with NumFramesToProcess 0 instead of a count, so the stop it waits for
        /// is the logger's StopRun. SpinUntil polls the status for up to 20 seconds and the
        /// assertion fails with the message on timeout.
        /// </summary>
        private static void RunUntilStopped(ProfilerRig rig)
        {
            rig.Capture.NumFramesToProcess = 0;
            rig.Source.Start();
            Assert.True(SpinWait.SpinUntil(() => rig.Source.Status == DataSourceStatus.Stopped, TimeSpan.FromSeconds(20)), "the logger did not stop the source");
        }
    }
}
