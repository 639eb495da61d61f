using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.PositionalStability;
using Fenreria.UI.Client.Results;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The positional stability map, through the program's composition to the software camera:
    /// reset as the adapter resets it (the PositionalStability settings node), saved to and
    /// loaded from CSV by the file builder the adapter hands its streams to. The adapter itself
    /// does not load here: its aperture overlay has a WPF colour.
    /// </summary>
    [Collection(ProfilerGraphCollection.Name)]
    public class PositionalStabilityJobTests
    {
        /// <summary>
        /// The CSV file holds the coordinates translated: it needs the result translator's X and Y
        /// coordinate and angle translators and the translation provider's XCoord/YCoord.
        /// A partition removed before takes no part (its calculations are disposed).
        /// </summary>
        [Fact]
        public async Task SavedMapLoadsBackAfterAReset()
        {
            ProfilerGraph.ConnectBeamMaker();
            var partitions = ProfilerGraph.Get<IPartitionsController>();
            partitions.RemovePartition(partitions.CreateNewPartition("Removed " + Guid.NewGuid().ToString("N").Substring(0, 6)));
            var controller = ProfilerGraph.Get<IDataSourceController>();
            var settings = ProfilerGraph.Get<IManageProgrammableSettings>();
            var builder = ProfilerGraph.Get<IPositionalStabilityDataFileBuilder>();
            var results = ProfilerGraph.Get<IResultsProvider>();
            var map = Listen(results, PositionalStabilityResultNames.PositionalStabilityFrame);
            var peak = Listen(results, PositionalStabilityResultNames.PositionalStabilityPeak);
            var meanX = Listen(results, PositionalStabilityResultNames.PositionalStabilityCentroidMeanX);
            var meanY = Listen(results, PositionalStabilityResultNames.PositionalStabilityCentroidMeanY);
            var spreadX = Listen(results, PositionalStabilityResultNames.PositionalStabilityD4SigmaX);
            int[] Counts() => (map.OValue as IFrame)?.Data.ToArray() ?? new int[0];
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                settings.AddSettings(ProgrammableCalculationNames.PositionalStability.ToString());
                controller.EnableCapture();
                ProfilerGraph.WaitFor(() => Counts().Sum() >= 3, "no centroids were taken");
                controller.DisableCapture();
                await Task.Delay(500);

                var counts = Counts();
                var (peakBefore, meanXBefore, meanYBefore, spreadXBefore) = (peak.Value, meanX.Value, meanY.Value, spreadX.Value);
                using (var stream = File.Create(file))
                {
                    builder.WriteData(stream);
                }

                settings.AddSettings(ProgrammableCalculationNames.PositionalStability.ToString());
                Assert.Equal(0, peak.Value);
                Assert.Null(meanX.Value);
                Assert.Equal(0, Counts().Sum());

                using (var stream = File.OpenRead(file))
                {
                    builder.ReadData(stream);
                }

                Assert.Equal(counts, Counts());
                Assert.Equal(peakBefore, peak.Value);
                Assert.Equal(meanXBefore.Value, meanX.Value.Value, 6);
                Assert.Equal(meanYBefore.Value, meanY.Value.Value, 6);
                Assert.Equal(spreadXBefore.Value, spreadX.Value.Value, 6);
            }
            finally
            {
                controller.DisableCapture();
                foreach (var listener in new[] { map, peak, meanX, meanY, spreadX })
                {
                    listener.Dispose();
                }

                File.Delete(file);
            }
        }

        /// <summary>
        /// The software camera's frames are 640 × 480 pixels of 3.45 µm: X counts from the first
        /// column, Y upwards from the last row, in the beam-width units (µm at start).
        /// </summary>
        [Fact]
        public void CoordinatesAreLengthsFromTheBottomLeftPixel()
        {
            ProfilerGraph.ConnectBeamMaker();
            var controller = ProfilerGraph.Get<IDataSourceController>();
            var results = ProfilerGraph.Get<IResultsProvider>();
            var x = results.GetTranslator<IXCoordTranslator>(null);
            var y = results.GetTranslator<IYCoordTranslator>(null);
            try
            {
                controller.EnableCapture();
                ProfilerGraph.WaitFor(() => Math.Abs(y.Translate(0) - 479 * 3.45) < 1e-6, "the Y origin did not follow the frame");
            }
            finally
            {
                controller.DisableCapture();
            }

            Assert.Equal("µm", x.Units);
            Assert.Equal(10 * 3.45, x.Translate(10), 6);
            Assert.Equal(0, y.Translate(479), 6);
            Assert.Equal(10, y.TranslateToBase(y.Translate(10)), 6);
            Assert.Equal(90, results.GetTranslator<IAngleTranslator>(null).Translate(Math.PI / 2), 6);
        }

        private static EvsaLix.UI.Results.IResultListener Listen(IResultsProvider results, ResultIdentifier name)
        {
            var listener = results.GetListener(name.ForFullAperture(), false);
            listener.Enable();
            return listener;
        }
    }
}
