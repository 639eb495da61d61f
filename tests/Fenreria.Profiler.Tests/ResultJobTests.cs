/*
 * Checks result engine jobs without running the camera. Spot builds 200×100 16-bit frames holding
 * one Gaussian spot, and Dispatch hands each one straight to the data source's frame-computer
 * manager. Results are then read from the result engine by string keys that combine result kind,
 * calculation name and a partition name or id. The tests cover partitions with their own region
 * and services, programmable settings written under the client's names, and window statistics with
 * the processing monitor's start and finish events. Change routers turn the engine's callbacks
 * into events that the tests count or record.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Xunit;
using Fenreria.Shared;

namespace Fenreria.Profiler.Tests
{
    /// <summary>
    /// The result engine's jobs the client's controllers drive: partitions with their own region,
    /// services and results, statistics, the processing monitor. Frames made here are handed to
    /// the frame computers as the client dispatches a buffered frame.
    /// </summary>
    [Collection("Profiler trunk")]
    public class ResultJobTests
    {
        /// <summary>
        /// This frame size is shared by Spot and by the partitions laid over it.
        /// </summary>
        private const int Width = 200, Height = 100;

        /// <summary>
        /// A 16-bit frame with a Gaussian spot (sigma 4 pixels) at the pixel given.
        /// </summary>
        private static IFrame Spot(double x, double y)
        {
            // Each pixel holds round(50000·exp(−r²/32)); since 2σ² = 32, σ is 4 pixels, and the
            // peak of 50000 fits in 16 bits. For example, a pixel 4 away holds round(30326.5…) =
            // 30327.
            var raw = new int[Width * Height];
            for (int row = 0; row < Height; row++)
            {
                for (int column = 0; column < Width; column++)
                    raw[row * Width + column] = (int)Math.Round(50000 * Math.Exp(-((column - x) * (column - x) + (row - y) * (row - y)) / 32.0));
            }

            var frame = new Frame();
            // The frame is 16-bit unsigned with 1 µm per pixel in both axes, so results in microns
            // read directly as pixel positions: a spot at column 150 gives a centroid of 150.
            frame.Fill(new RawFrame(Width, Height, DataEncoding.Intel_16, 1, 1, BinType.Unsigned) { PixelScaleXum = 1, PixelScaleYum = 1 }, raw, 1, 1);
            return frame;
        }

        private static void Dispatch(ProfilerRig rig, IFrame frame)
        {
            // The tests read results as soon as this call returns.
            rig.DataSource.GetInterface<IManageFrameComputers>(DataSourceInterfaces.IManageFrameComputers.ToString()).ComputeFrame(frame);
        }

        private static IResult Value(ProfilerRig rig, string key)
        {
            // The result is looked up by its full key on every call; after a partition is removed,
            // its keys return null.
            return rig.ResultEngine.GetInterface<IResult>(key);
        }

        /// <summary>
        /// A partition created with its geometry computes its results from its own
        /// region, with its own processor, apertures and cursor; it keeps its id when renamed, is
        /// activated and removed, and each change is told.
        /// </summary>
        [Fact]
        public void A_partition_computes_its_results_from_its_own_region()
        {
            using (var rig = new ProfilerRig())
            {
                var manager = rig.ResultEngine.GetInterface<IPartitionManager>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel.ToString());
                var told = new List<string>();
                var router = new PartitionsChangeRouter();
                // Recording the partition names at each count change shows which partition was
                // added or removed, and in what order.
                router.NumPartitionsChange += s => told.Add("partitions " + string.Join(",", ((IPartitionManager)s).GetPartitionNames()));
                router.PartitionNameChange += s => told.Add("renamed");
                router.ActivePartitionChange += s => told.Add("active " + ((IPartitionManager)s).ActivePartition);
                Assert.True(manager.AddCallback(router));
                // The Full Frame results exist before any partition is created.
                Assert.NotNull(Value(rig, "ResultCurrentValue.centroidX.Full Frame"));

                // Left covers columns 0–99 and Right covers columns 100–199 of the 200×100 frame.
                var left = manager.GetOrCreatePartition("Left", Width, Height, 100, 100, 0, 0);
                var right = manager.GetOrCreatePartition("Right", Width, Height, 100, 100, 100, 0);
                // The spot at 150,50 lies at the centre of Right.
                Dispatch(rig, Spot(150, 50));

                // Right reports its centroid in full-frame coordinates: 150, not 50 within the
                // partition.
                Assert.Equal(150, Value(rig, $"ResultCurrentValue.centroidX.{right.Id}").Value.Value, 3);
                Assert.Equal(150, Value(rig, "ResultCurrentValue.centroidX.Full Frame").Value.Value, 3);
                // Left sees only the far tail, at least 50 pixels (over 12σ) from the spot, so its
                // total must stay under a thousandth of Right's.
                Assert.InRange(Value(rig, $"ResultCurrentValue.powerEnergyTotal.{left.Id}").Value.Value, 0, 1e-3 * Value(rig, $"ResultCurrentValue.powerEnergyTotal.{right.Id}").Value.Value);
                // Each partition gets its own processor, auto aperture and manual aperture
                // instances under keys suffixed with its id.
                Assert.NotSame(rig.ResultEngine.GetInterfaceX($"ResultProcessorInterface.{left.Id}"), rig.ResultEngine.GetInterfaceX($"ResultProcessorInterface.{right.Id}"));
                Assert.NotSame(rig.ResultEngine.GetInterfaceX($"AutoAperture.{left.Id}"), rig.ResultEngine.GetInterfaceX($"AutoAperture.{right.Id}"));
                Assert.NotSame(rig.ResultEngine.GetInterfaceX($"ManualAperture.{left.Id}"), rig.ResultEngine.GetInterfaceX($"ManualAperture.{right.Id}"));
                Assert.IsAssignableFrom<ICursor>(rig.ResultEngine.GetInterfaceX($"{ResultEngineInterfaces.ICursorTrunk}.{right.Id}"));
                // Right's limit is centred at the middle of its region, (150,50).
                Assert.Equal(new System.Windows.Point(150, 50), ((ILimit)right).LimitingFormat.Center);

                manager.RenamePartition(right, "East");
                manager.ActivePartition = "East";
                // The renamed partition is reached through NameToID, and resetting its processor
                // clears its results.
                var processor = rig.ResultEngine.GetInterface<ICalculationInvalidatable>($"ResultProcessorInterface.{manager.NameToID("East")}");
                processor.Reset();

                // The old id's result is cleared, which shows the rename kept the id; the Full
                // Frame result is untouched.
                Assert.Null(Value(rig, $"ResultCurrentValue.centroidX.{right.Id}").Value);
                Assert.Equal(150, Value(rig, "ResultCurrentValue.centroidX.Full Frame").Value.Value, 3);

                manager.RemovePartition(right);

                // The order is two creations, the rename, East made active, the removal, and the
                // active partition falling back to Full Frame once East is gone.
                Assert.Equal(new[] { "partitions Full Frame,Left", "partitions Full Frame,Left,Right", "renamed", "active East", "partitions Full Frame,Left", "active Full Frame" }, told);
                // After removal, keys with the partition's id no longer resolve.
                Assert.Null(Value(rig, $"ResultCurrentValue.centroidX.{right.Id}"));
            }
        }

        /// <summary>
        /// Settings the client writes in its spelling of nodes and keys are those the
        /// calculations read, and their changes are told.
        /// </summary>
        [Fact]
        public void Programmable_settings_in_the_clients_spelling_reach_the_calculations()
        {
            using (var rig = new ProfilerRig())
            {
                var settings = rig.ResultEngine.GetInterface<IManageProgrammableSettings>(ResultEngineInterfaces.IManageProgrammableSettings.ToString());
                int knifeEdgeChanges = 0;
                var router = new ProgrammableCalculationChangeRouter();
                router.KnifeEdgeSettingsChange += _ => knifeEdgeChanges++;
                settings.AddCallback(router);

                // Writes use the client's node and key names (KnifeEdgeSettings, LowClipThreshold,
                // Multiplier).
                settings.AddSettings(ProgrammableCalculationNames.KnifeEdgeSettings.ToString(), new PersistentStateDictionary
                {
                    [KnifeEdgeSettings.LowClipThreshold.ToString()] = 0.2,
                    [KnifeEdgeSettings.Multiplier.ToString()] = 2.5,
                });
                settings.AddSettings(ProgrammableCalculationNames.SmallestAperture.ToString(), new PersistentStateDictionary { [SmallestApertureSettings.Threshold.ToString()] = 0.5 });
                Dispatch(rig, Spot(100, 50));

                // Reading under KNIFE_EDGE with the CLIP and MULTIPLIER keys must return the same
                // values, showing that both spellings reach one store.
                var knifeEdge = settings.GetSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString());
                Assert.Equal((0.2, 2.5), ((double)knifeEdge[KnifeEdgeSettings.CLIP.ToString()], (double)knifeEdge[KnifeEdgeSettings.MULTIPLIER.ToString()]));
                // Only the knife-edge write counts here; the SmallestAperture write raises no
                // KnifeEdgeSettings change.
                Assert.Equal(1, knifeEdgeChanges);
                // This is the programmable aperture at threshold 0.5, kept for the ratio below.
                double half = Value(rig, "ResultCurrentValue.smallestAperatureProg.Full Frame").Value.Value;
                settings.AddSettings(ProgrammableCalculationNames.SmallestAperture.ToString(), new PersistentStateDictionary { [SmallestApertureSettings.Threshold.ToString()] = 0.865 });
                Dispatch(rig, Spot(100, 50));

                // At threshold 0.865 the programmable aperture must match the fixed 86.5% aperture
                // to six places.
                Assert.Equal(Value(rig, "ResultCurrentValue.smallestAperture865.Full Frame").Value.Value, Value(rig, "ResultCurrentValue.smallestAperatureProg.Full Frame").Value.Value, 6);
                // For a circular Gaussian the radius enclosing fraction P grows as sqrt(−ln(1−P)),
                // so the 50% to 86.5% ratio is sqrt(0.693/2.0) ≈ 0.59, which lies in the range.
                Assert.InRange(half / Value(rig, "ResultCurrentValue.smallestAperture865.Full Frame").Value.Value, 0.5, 0.65);
            }
        }

        /// <summary>
        /// Statistics over a window of frames; the monitor tells the start and finish of each
        /// frame; a reset starts the samples anew.
        /// </summary>
        [Fact]
        public void Statistics_over_a_window_take_the_last_frames()
        {
            using (var rig = new ProfilerRig())
            {
                var statistic = rig.ResultEngine.GetInterface<IMasterStatistic>(ResultEngineInterfaces.IMasterStatistic.ToString());
                var monitor = rig.ResultEngine.GetInterface<IMonitorProcesses>(ResultEngineInterfaces.ProcessorMonitor.ToString());
                int started = 0, finished = 0, resets = 0;
                var processing = new ResultProcessingChangeRouter();
                processing.ProcessingStart += _ => started++;
                processing.ProcessingFinish += _ => finished++;
                monitor.AddCallback(processing);
                var statisticRouter = new MasterStatisticChangeRouter();
                statisticRouter.ResetChange += _ => resets++;
                statistic.AddCallback(statisticRouter);
                // A window of 3 keeps the statistics on the last three frames only.
                statistic.Mode = StatisticMode.Window;
                statistic.FrameCount = 3;
                // The result object is fetched once; its Value follows the statistic as frames
                // arrive.
                var mean = Value(rig, "StatisticValue.centroidX.Mean.Full Frame");

                foreach (var x in new[] { 100, 110, 120, 130, 140 })
                    Dispatch(rig, Spot(x, 50));

                // The window holds 120, 130 and 140: mean 130, min 120, max 140, and a sample
                // standard deviation of sqrt((100+0+100)/2) = 10.
                Assert.Equal(130, mean.Value.Value, 3);
                Assert.Equal(120, Value(rig, "StatisticValue.centroidX.Min.Full Frame.Displayed").Value.Value, 3);
                Assert.Equal(140, Value(rig, "StatisticValue.centroidX.Max.Full Frame").Value.Value, 3);
                Assert.Equal(10, Value(rig, "StatisticValue.centroidX.StdDev.Full Frame").Value.Value, 3);
                Assert.Equal(3, Value(rig, "StatisticValue.centroidX.SampleSize.Full Frame").Value);
                // The monitor reports one start and one finish for each of the five dispatched
                // frames.
                Assert.Equal((5, 5), (started, finished));

                statistic.Reset();

                // After the reset the mean has no samples, so its value is null.
                Assert.Null(mean.Value);
                // One Reset call is reported as three reset changes.
                Assert.Equal(3, resets);
            }
        }
    }
}
