/*
 * Drives the profiler trunk's data-source jobs on the software camera through ProfilerRig: capture
 * with buffer, rate and count callbacks; frame averaging and summing; frame format, gain, gamma
 * and black level; trigger input, trigger output and the video trigger; and the Ultracal baseline.
 * Router objects turn the trunks' callbacks into C# events, which the tests count or write to
 * lists. Each test checks both the recorded pixels and the order and number of notifications. The
 * Collection attribute runs these tests one at a time with the rest of the "Profiler trunk"
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// The data-source jobs the client's controllers drive, through the trunk and its callbacks,
    /// on the software camera.
    /// </summary>
    [Collection("Profiler trunk")]
    public class DataSourceJobTests
    {
        /// <summary>
        /// Capture of a number of frames with its status, rate and served frames; buffer
        /// size, current frame, locking and release.
        /// </summary>
        [Fact]
        public void A_capture_fills_the_buffer_and_its_frames_can_be_locked_and_released()
        {
            using (var rig = new ProfilerRig())
            {
                // The returned camera is not needed here; other tests use it to set beam and noise
                // values.
                rig.ConnectBeamMaker();
                var buffer = rig.DataSource.GetInterface<IFrameBuffer>(DataSourceInterfaces.IFrameBufferTrunk.ToString());
                var bufferRouter = new FrameBufferRouter();
                int sizes = 0, served = 0, counts = 0;
                var rates = new List<int>();
                bufferRouter.BufferSizeChange += _ => sizes++;
                bufferRouter.FrameServe += _ => served++;
                var rateRouter = new CaptureRateRouter();
                rateRouter.RateChange += r => rates.Add(r);
                var captureRouter = new CaptureChangeRouter();
                captureRouter.NumFramesToProcessChange += _ => counts++;
                rig.DataSource.AddCallback(bufferRouter);
                rig.DataSource.AddCallback(rateRouter);
                rig.Capture.AddCallback(captureRouter);

                // Resizing to four slots must raise exactly one BufferSizeChange.
                buffer.NumFrames = 4;
                rig.Run(6);

                Assert.Equal(1, sizes);
                Assert.Equal(1, counts);
                Assert.Equal(6, served);
                // The first six rate reports count 1 to 6, and the last report is 0.
                Assert.Equal(Enumerable.Range(1, 6), rates.Take(6));
                Assert.Equal(0, rates.Last());
                Assert.Equal(3, buffer.CurrentFrameNum);
                // 640 × 480 pixels at four bytes each is 1,228,800 bytes.
                Assert.Equal(640UL * 480 * 4, rig.Capture.BufferedFrameSize);
                Assert.Equal(DataSourceStatus.Stopped, rig.Source.Status);

                // Every slot is protected and then slot 3 is released; after two more frames only
                // 1, 2 and 4 stay protected, and the buffer still has four slots.
                buffer.WriteProtectAllOn = true;
                buffer.ReleaseWriteProtect(3);
                rig.Run(2);

                Assert.Equal(new[] { 1, 2, 4 }, buffer.WriteProtectList);
                Assert.Equal(4, buffer.NumFrames);
            }
        }

        /// <summary>
        /// Averaging N frames takes the noise down by the root of N; a sum of N frames keeps
        /// full scale by shifting its counts less.
        /// </summary>
        [Fact]
        public void Averaging_takes_the_noise_down_and_summing_adds_up_the_frames()
        {
            using (var rig = new ProfilerRig())
            {
                var camera = rig.ConnectBeamMaker();
                camera.NoiseType = NoiseDistribution.Gaussian;
                // Gaussian noise gives the background a spread that averaging can reduce.
                camera.NoiseDB = 30;
                var processor = rig.DataSource.GetInterface<IProcessor>(DataSourceInterfaces.IDSProcessorTrunk.ToString());
                using (var recorder = rig.Record())
                {
                    rig.Run(1);
                    double single = BackgroundNoise(recorder);
                    processor.FrameAverageCount = 16;
                    rig.Run(16);
                    double averaged = BackgroundNoise(recorder);

                    // Averaging 16 frames should cut the noise by √16 = 4; the window is 4 ± 20 %.
                    Assert.InRange(single / averaged, 3.2, 4.8);

                    camera.NoiseType = NoiseDistribution.None;
                    processor.FrameAverageCount = 1;
                    processor.FrameSummingCount = 4;
                    rig.Run(1);

                    // One frame from each Run(1) and sixteen from Run(16) make 18 recorded frames.
                    Assert.Equal(1 + 16 + 1, recorder.Count);
                    // 31 − 16 − 2 = 13: two bits less shift than a single 16-bit frame, which
                    // leaves room for a sum of 2² = 4 frames.
                    Assert.Equal(31 - 16 - 2, recorder.Frames.Last().Shift);
                    // 4 × 0.85 × 65535 = 222,819 counts at the centre pixel.
                    Near(4 * 0.85 * 65535, recorder.Pixel(320, 240));
                }
            }
        }

        /// <summary>
        /// The centre pixel sits half a pixel off the beam's centre: within 0.2 %.
        /// </summary>
        private static void Near(double expected, double actual)
        {
            // Both bounds are inclusive, ±0.2 % of the expected value.
            Assert.InRange(actual, expected * 0.998, expected * 1.002);
        }

        /// <summary>
        /// The standard deviation of a corner of the last frame, in raw counts.
        /// </summary>
        private static double BackgroundNoise(FrameRecorder recorder)
        {
            var values = new List<double>();
            // The top-left 60 × 60 corner, 3600 pixels, is used as background.
            for (int y = 0; y < 60; y++)
            {
                for (int x = 0; x < 60; x++)
                    values.Add(recorder.Pixel(x, y));
            }

            double mean = values.Average();
            // Population standard deviation: divides by the count, not the count minus one.
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / values.Count);
        }

        /// <summary>
        /// Frame format, gamma, gain and black level act on the frames and are told to
        /// the camera trunk's listeners.
        /// </summary>
        [Fact]
        public void Format_gamma_gain_and_black_level_change_the_frames_and_are_told()
        {
            using (var rig = new ProfilerRig())
            {
                var camera = rig.ConnectBeamMaker();
                camera.BeamIntensityScale = 0.25;
                var told = new List<string>();
                var rawRouter = new RawDataSourceRouter("test");
                rawRouter.FrameFormatChange += s => told.Add("format " + ((IRawDataSource)s).CurrentFrameFormat.Name);
                var gammaRouter = new GammaRouter("test");
                gammaRouter.GammaChange += s => told.Add("gamma " + ((IRawDataSource)s).Gamma);
                var egbRouter = new EGBRouter("test");
                egbRouter.GainChange += s => told.Add("gain " + ((IEGB)s).Gain);
                egbRouter.BlacklevelChange += s => told.Add("black " + ((IEGB)s).Blacklevel);
                // AddCallback must accept each router.
                foreach (IServerChange router in new IServerChange[] { rawRouter, gammaRouter, egbRouter })
                    Assert.True(rig.RawTrunk.AddCallback(router));

                var raw = rig.RawTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.IRawDataSourceTrunk.ToString());
                var egb = rig.RawTrunk.GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString());
                raw.AddCustomFrameFormat(new RawFrame(320, 240, DataEncoding.Intel_16, 1, 1, BinType.Unsigned) { PixelScaleXum = 3.45, PixelScaleYum = 3.45 });
                raw.SetFrameFormatByName("320X240:1s:16bpp");
                // The setters are called in the order the told list must show, after the format
                // change.
                egb.Gain = 2;
                raw.Gamma = 2;
                egb.Blacklevel = 100;
                using (var recorder = rig.Record())
                {
                    rig.Run(1);

                    Assert.Equal(320, recorder.Frames[0].Width);
                    // 65535 × 0.5 × 0.5 + 100 = 16,483.75 counts at the centre.
                    Near(65535 * 0.5 * 0.5 + 100, recorder.Pixel(160, 120));
                    // A corner pixel holds just the black level.
                    Assert.Equal(100, recorder.Pixel(0, 0));
                }

                Assert.Equal(new[] { "format 320X240:1s:16bpp", "gain 2", "gamma 2", "black 100" }, told);
                // 320 × 240 pixels at four bytes each is 307,200 bytes, so the buffered size
                // follows the new format.
                Assert.Equal(320UL * 240 * 4, rig.Capture.BufferedFrameSize);
            }
        }

        /// <summary>
        /// With its trigger input on the camera takes a frame only the delay after an edge of
        /// the chosen polarity; the trigger output pulses with each frame; a video trigger level
        /// lets through only frames that reach it.
        /// </summary>
        [Fact]
        public void Triggers_let_through_only_the_frames_they_are_set_for()
        {
            using (var rig = new ProfilerRig())
            {
                var camera = rig.ConnectBeamMaker();
                var trigger = rig.RawTrunk.GetInterface<ITrigger>(RawDataSourceInterfaces.ITrigger.ToString());
                var told = new List<string>();
                var router = new TriggerRouter("test");
                router.TriggerInChange += s => told.Add("in " + ((ITrigger)s).TriggerIn);
                router.TriggerInPolarityChange += s => told.Add("polarity " + ((ITrigger)s).TriggerInPolarity);
                router.TriggerInDelayChange += s => told.Add("delay " + ((ITrigger)s).TriggerInDelay);
                rig.RawTrunk.AddCallback(router);
                trigger.TriggerIn = true;
                trigger.TriggerInPolarity = TriggerPolarity.Negative;
                trigger.TriggerInDelay = 200;
                trigger.TriggerOut = true;

                using (var recorder = rig.Record())
                {
                    rig.Capture.NumFramesToProcess = 1;
                    rig.Source.Start();
                    // The input goes high first; with negative polarity the camera waits for the
                    // falling edge.
                    camera.TriggerInput = true;
                    Thread.Sleep(300);
                    // 300 ms with the input high and no falling edge yields no frame.
                    Assert.Equal(0, recorder.Count);

                    // The time is taken before the edge, so the measured gap can only come out
                    // longer than the real one.
                    var edge = DateTime.UtcNow;
                    camera.TriggerInput = false;
                    // The result of SpinUntil is not checked; a timeout shows up in the count
                    // assertion that follows.
                    SpinWait.SpinUntil(() => rig.Source.Status != DataSourceStatus.Running, TimeSpan.FromSeconds(5));

                    Assert.Equal(1, recorder.Count);
                    // Allows 10 ms less than the 200 ms delay that was set.
                    Assert.True(recorder.Frames[0].Time - edge >= TimeSpan.FromMilliseconds(190));
                    Assert.Equal(1, camera.TriggerOutPulses);
                }

                // TriggerOut is not listed because the router is only subscribed to input,
                // polarity and delay changes.
                Assert.Equal(new[] { "in True", "polarity Negative", "delay 200" }, told);

                trigger.TriggerIn = false;
                var video = rig.DataSource.GetInterface<IVideoTrigger>(DataSourceInterfaces.IDataSourceHW2CoreLogicTrigger.ToString());
                video.VideoTriggerLevel = "50%";
                // At scale 0.4 no frame passes the 50 % level during the 300 ms wait; at 0.6, two
                // frames pass.
                camera.BeamIntensityScale = 0.4;
                using (var recorder = rig.Record())
                {
                    rig.Capture.NumFramesToProcess = 0;
                    rig.Source.Start();
                    Thread.Sleep(300);
                    Assert.Equal(0, recorder.Count);

                    camera.BeamIntensityScale = 0.6;
                    rig.Source.Stop();
                    rig.Run(2);
                    Assert.Equal(2, recorder.Count);
                }
            }
        }

        /// <summary>
        /// A calibration started with the beam on asks for it blocked; once the frames are
        /// dark it averages them, and the baseline is taken off the frames that follow.
        /// </summary>
        [Fact]
        public void Ultracal_waits_for_the_beam_blocked_then_takes_the_baseline_off()
        {
            using (var rig = new ProfilerRig())
            {
                var camera = rig.ConnectBeamMaker();
                camera.OffsetDC = 5;
                var ultracal = rig.DataSource.GetInterface<IUltracal>(DataSourceInterfaces.IUltracal.ToString());
                var detections = new List<bool>();
                var done = new ManualResetEventSlim();
                int fives = 0;
                var detection = new UltracalBeamDetectionRouter();
                detection.BeamDetectionChange += s => detections.Add(((IUltracal)s).BeamBlocked);
                var router = new UltracalRouter();
                router.FiveFramesAverage += _ => fives++;
                // Done is set only when a run has ended with 100 % averaged.
                router.InProcessChange += s =>
                {
                    if (!((IUltracal)s).UltracalInProcess && ((IUltracal)s).PercentAveraged == 100)
                        done.Set();
                };
                ultracal.AddCallback(detection);
                ultracal.AddCallback(router);
                // Clears any notifications from before the calibration starts, so the list holds
                // only those from ToggleStart on.
                detections.Clear();

                ultracal.ToggleStart();
                // The first detection (beam not blocked) must arrive before the beam goes dark, so
                // the list then shows the change to blocked.
                SpinWait.SpinUntil(() => detections.Count > 0, TimeSpan.FromSeconds(5));
                camera.BeamIntensityScale = 0;

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the calibration did not end");
                Assert.Equal(new[] { false, true }, detections);
                // Five FiveFramesAverage notifications during one calibration.
                Assert.Equal(5, fives);
                Assert.True(SpinWait.SpinUntil(() => rig.Source.Status == DataSourceStatus.Stopped, TimeSpan.FromSeconds(5)), "the calibration left the source running");

                camera.BeamIntensityScale = 0.85;
                using (var recorder = rig.Record())
                {
                    rig.Run(1);

                    // The camera's DC offset of 5 is taken off, leaving a zero corner.
                    Assert.Equal(0, recorder.Pixel(0, 0));
                    // 0.85 × 65535 = 55,704.75 counts at the centre, with the baseline removed.
                    Near(0.85 * 65535, recorder.Pixel(320, 240));
                }
            }
        }
    }
}
