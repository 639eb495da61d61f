using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.UI.BeamDisplay;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.PositionalStability;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The positional stability map (the view model's Reset, Save and Load go to its adapter),
    /// through the program's composition to the software camera.
    /// </summary>
    [Collection(ProfilerGraphCollection.Name)]
    public class PositionalStabilityJobTests
    {
        /// <summary>
        /// The CSV file holds the coordinates translated: it needs the result translator's X and Y
        /// coordinate and angle translators and the translation provider's XCoord/YCoord (slip 4).
        /// </summary>
        [Fact(Skip = "Needs the X/Y coordinate and angle translators of the result translator and TrunkTranslationProvider's XCoord/YCoord")]
        public async Task SavedMapLoadsBackAfterAReset()
        {
            ProfilerGraph.ConnectBeamMaker();
            var controller = ProfilerGraph.Get<IDataSourceController>();
            var adapter = ProfilerGraph.Get<IPositionalStabilityAdapter>();
            BeamDisplayApertureOverlay aperture = null;
            adapter.AutoApertureChanged.Subscribe(a => aperture = a);
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            await adapter.Subscribe();
            try
            {
                adapter.Reset();
                controller.EnableCapture();
                ProfilerGraph.WaitFor(() => adapter.CurrentFrame?.GetData().Sum() >= 3, "no centroids were taken");
                controller.DisableCapture();
                await Task.Delay(500);

                var counts = adapter.CurrentFrame.GetData().ToArray();
                var peak = adapter.Peak;
                var center = aperture.Center;
                using (var stream = File.Create(file))
                {
                    adapter.Save(stream);
                }

                adapter.Reset();
                Assert.Equal(0, adapter.Peak);
                Assert.Equal(0, adapter.CurrentFrame.GetData().Sum());

                using (var stream = File.OpenRead(file))
                {
                    adapter.Load(stream);
                }

                Assert.Equal(peak, adapter.Peak);
                Assert.Equal(counts, adapter.CurrentFrame.GetData());
                Assert.Equal(center.X, aperture.Center.X, 6);
                Assert.Equal(center.Y, aperture.Center.Y, 6);
            }
            finally
            {
                await adapter.Unsubscribe();
                File.Delete(file);
            }
        }
    }
}
