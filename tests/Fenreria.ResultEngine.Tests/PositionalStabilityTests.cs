/*
 * Feeds one engine four Gaussian frames at given positions, records the centroid it reports for
 * each, and checks the positional-stability results against population statistics of those points.
 * It then round-trips the state through the settings. It writes to the WriteToFile node, resets
 * through the PositionalStability node, and reads the written frame and points back through
 * ReadFromFile, after which the statistics return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Xunit;

namespace Fenreria.ResultEngine.Tests
{
    /// <summary>
    /// The positional stability rule: the statistics of the beam centroids over the frames since
    /// the last reset.
    /// </summary>
    public class PositionalStabilityTests
    {
        [Fact]
        public void Positional_stability_is_the_statistics_of_the_centroids_since_the_reset()
        {
            var engine = new Engine();
            var centroids = new List<Point>();
            IFrame frame = null;
            foreach (var (x, y) in new[] { (40.2, 50.7), (44.6, 52.1), (41.0, 58.3), (40.2, 50.7) })
            {
                // The first and last positions match, so their centroids land on the same pixel of
                // the count frame.
                frame = TestFrame.Gaussian(6, 4, 0, x, y);
                engine.Receive(frame);
                // The expected values use the centroids the engine reports, not the requested
                // positions, so sub-pixel deviations of the Gaussian do not matter.
                centroids.Add(new Point(engine.Value("centroidX"), engine.Value("centroidY")));
            }

            // Computing the same frame again adds no centroid.
            engine.Receive(frame);

            // The repeated frame is not counted, so these are over four centroids. Average divides
            // by n, giving population variances: at the requested positions the x deviations from
            // 41.5 are −1.3, 3.1, −0.5 and −1.3, for a variance of 3.31 and a d4-sigma near 7.28.
            double meanX = centroids.Average(p => p.X), meanY = centroids.Average(p => p.Y);
            double varianceX = centroids.Average(p => (p.X - meanX) * (p.X - meanX));
            double varianceY = centroids.Average(p => (p.Y - meanY) * (p.Y - meanY));
            double covariance = centroids.Average(p => (p.X - meanX) * (p.Y - meanY));
            Assert.Equal(meanX, engine.Value("positionalStabilityCentroidMeanX"), 6);
            Assert.Equal(meanY, engine.Value("positionalStabilityCentroidMeanY"), 6);
            Assert.Equal(centroids[3].X, engine.Value("positionalStabilityCentroidX"), 9);
            Assert.Equal(centroids[3].Y, engine.Value("positionalStabilityCentroidY"), 9);
            Assert.Equal(4 * Math.Sqrt(varianceX), engine.Value("positionalStabilityD4SigmaX"), 6);
            Assert.Equal(4 * Math.Sqrt(varianceY), engine.Value("positionalStabilityD4SigmaY"), 6);
            Assert.Equal(2 * Math.Sqrt(2) * Math.Sqrt(varianceX + varianceY), engine.Value("positionalStabilityD4Sigma"), 6);
            // The angle of the centroid cloud's principal axis, as half the atan2 of twice the
            // covariance over the variance difference.
            Assert.Equal(0.5 * Math.Atan2(2 * covariance, varianceX - varianceY), engine.Value("positionalStabilityOrientation"), 6);

            // The count frame has the camera's size; the first and last frames share a pixel.
            var counts = (IFrame)engine.Result("positionalStabilityFrame").OValue;
            // The count frame holds one count per centroid, four in total.
            Assert.Equal(128, counts.Width);
            Assert.Equal(4, counts.Data.Sum());
            // The first centroid, near (40.2, 50.7), rounds to pixel (40, 51) at index 51 × 128 +
            // 40. The last centroid lands there too, so that pixel holds 2, which is also the
            // peak.
            Assert.Equal(2, counts.Data[(int)Math.Round(centroids[0].Y) * 128 + (int)Math.Round(centroids[0].X)]);
            Assert.Equal(2, engine.Value("positionalStabilityPeak"));

            // Writing puts the centroids and the count frame in the WriteToFile node.
            engine.Settings.AddSettings(ProgrammableCalculationNames.WriteToFile.ToString(), null);
            // Assert.Equal on sequences is ordered, so the points come back in the order the
            // frames were received.
            var written = engine.Settings.GetSettings(ProgrammableCalculationNames.WriteToFile.ToString());
            var points = ((IEnumerable<Point>)written[PositionalStabilitySettings.Points.ToString()]).ToList();
            Assert.Equal(centroids, points);

            // A reset starts over: no centroid, an empty count frame.
            engine.Settings.AddSettings(ProgrammableCalculationNames.PositionalStability.ToString());
            // Adding the PositionalStability node with no dictionary clears the collected
            // centroids: the mean has no value and the count frame is all zero.
            Assert.Null(engine.Result("positionalStabilityCentroidMeanX").Value);
            Assert.Equal(0, engine.Value("positionalStabilityPeak"));
            Assert.Equal(0, ((IFrame)engine.Result("positionalStabilityFrame").OValue).Data.Sum());

            // Reading back the centroids written gives the same statistics.
            engine.Settings.AddSettings(ProgrammableCalculationNames.ReadFromFile.ToString(), new PersistentStateDictionary
            {
                [PositionalStabilitySettings.Frame.ToString()] = written[PositionalStabilitySettings.Frame.ToString()],
                [PositionalStabilitySettings.Points.ToString()] = new Queue<Point>(points),
            });
            // The read-back restores the written count frame and the points, given as a Queue, so
            // the mean, the y width and the peak of 2 match their values before the reset.
            Assert.Equal(meanX, engine.Value("positionalStabilityCentroidMeanX"), 6);
            Assert.Equal(4 * Math.Sqrt(varianceY), engine.Value("positionalStabilityD4SigmaY"), 6);
            Assert.Equal(2, engine.Value("positionalStabilityPeak"));
        }
    }
}
