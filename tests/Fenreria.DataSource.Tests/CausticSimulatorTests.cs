using System;
using System.Linq;
using Xunit;

namespace Fenreria.DataSource.Tests
{
    [Collection("Data server")]
    public class CausticSimulatorTests
    {
        /// <summary>
        /// Waist 200 um at z0 = 50 mm, divergence from M² at 632.8 nm, 20 mm astigmatism: away
        /// from the waist the frames' second-moment widths follow w(z) = sqrt(w0² + (theta dz)²)
        /// per axis, and the spot sits at the centroid set.
        /// </summary>
        [Fact]
        public void The_software_camera_frames_follow_the_beam_the_caustic_simulator_sets()
        {
            using (var rig = new DataSourceRig())
            {
                rig.SelectBeamMaker();
                var simulator = new CausticSimulator.CausticSimulator(rig.SourceSelect);
                simulator.SetNoNoise();
                simulator.Z0 = 50;
                simulator.W0 = 200;
                simulator.Lambda = 632.8;
                simulator.M2 = 1.2;
                simulator.Astigmatism = 20;
                simulator.ZLoc = 100;
                simulator.CentroidX = 140;
                simulator.CentroidY = 170;

                var (x, y, widthX, widthY) = rig.Capture(1).Single().Moments();

                double theta = 4 * 632.8 * 1.2 / (Math.PI * 200) / 1000;
                Assert.Equal(Math.Sqrt(200 * 200 + Math.Pow(theta * 60000, 2)), widthX, 0.01 * widthX);
                Assert.Equal(Math.Sqrt(200 * 200 + Math.Pow(theta * 40000, 2)), widthY, 0.01 * widthY);
                Assert.Equal(140, x, 0.5);
                Assert.Equal(170, y, 0.5);

                simulator.ZLoc = 50;
                simulator.Astigmatism = 0;
                var waist = rig.Capture(1).Single().Moments();
                Assert.Equal(200, waist.WidthX, 2.0);
                Assert.Equal(200, waist.WidthY, 2.0);
            }
        }
    }
}
