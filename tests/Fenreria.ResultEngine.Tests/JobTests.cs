using System;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine.Services;
using Xunit;

namespace Fenreria.ResultEngine.Tests
{
    /// <summary>
    /// One test per job: results computed by the engine created for an application, from frames
    /// with known answers. Widths are in pixels.
    /// </summary>
    public class JobTests
    {
        private const double SigmaX = 8, SigmaY = 5;

        /// <summary>
        /// A 20 x 10 rectangle of 1000 counts with one pixel of 5000 at (25, 12).
        /// </summary>
        private static TestFrame Rectangle() =>
            new TestFrame(64, 48, (x, y) => x == 25 && y == 12 ? 5000 : x >= 10 && x < 30 && y >= 5 && y < 15 ? 1000 : 0);

        /// <summary>
        /// Within the share of the expected value.
        /// </summary>
        private static void Near(double expected, double actual, double share = 0.01)
        {
            Assert.InRange(actual, expected - Math.Abs(expected) * share, expected + Math.Abs(expected) * share);
        }

        [Fact]
        public void Power_and_energy_results_of_a_rectangle()
        {
            var engine = new Engine();
            var frame = Rectangle();
            var monitor = engine.Service<EnergyMonitor>(ResultEngineInterfaces.EnergyMonitor);
            monitor.Multiplier = 0.5;
            monitor.EMType = EnergyMonitorType.Energy;
            engine.Set(ProgrammableCalculationNames.AveragePulsePowerCalculationName, PulseSettings.PulseRate.ToString(), 1000d);
            engine.Set(ProgrammableCalculationNames.PeakPulsePower, PulseSettings.PulseWidth.ToString(), 10d);
            engine.Set(ProgrammableCalculationNames.EfficiencyCalculationName, EfficiencySettings.EnergyMonitorType.ToString(), EnergyMonitorType.Energy);
            engine.Set(ProgrammableCalculationNames.EfficiencyCalculationName, EfficiencySettings.ExpectedOutput.ToString(), 204000 * 65536d);
            engine.Receive(frame);

            double total = (199 * 1000 + 5000) * 65536d, cx = (1000 * 200 * 19.5 + 4000 * 25) / 204000d, cy = (1000 * 200 * 9.5 + 4000 * 12) / 204000d;
            Assert.Equal(total, engine.Value("powerEnergyTotal"));
            Assert.Equal(5000 * 65536d, engine.Value("powerEnergyPeak"));
            Assert.Equal(0, engine.Value("powerEnergyMin"));
            Assert.Equal(25, engine.Value("peakLocX"));
            Assert.Equal(12, engine.Value("peakLocY"));
            Assert.Equal(cx, engine.Value("centroidX"), 6);
            Assert.Equal(cy, engine.Value("centroidY"), 6);
            Assert.Equal(total / 2, engine.Value("powerEnergyTotal_PE_"));
            Assert.Equal(total / 2 / engine.Value("crossSectionArea"), engine.Value("avg_PE_Density"), 6);
            Assert.Equal(total * 1000 * 0.5, engine.Value("avgPulsePower"), 6);
            Assert.Equal(total / 10e-6 * 0.5, engine.Value("peakPulsePower"), 1);
            Assert.Equal(0.5, engine.Value("efficiency"), 6);

            // The beam-width square about the centroid, turned by the orientation.
            double side = engine.Value("BeamWidth"), angle = engine.Value("Orientation_DoesNotForceOffAxis");
            var inSquare = Enumerable.Range(0, frame.Data.Length).Where(i =>
            {
                double dx = i % 64 - cx, dy = i / 64 - cy;
                return Math.Abs(dx * Math.Cos(angle) - dy * Math.Sin(angle)) <= side / 2 && Math.Abs(dx * Math.Sin(angle) + dy * Math.Cos(angle)) <= side / 2;
            }).Sum(i => (double)frame.Data[i]);
            Assert.Equal(inSquare, engine.Value("BeamTotal"));
        }

        [Fact]
        public void Second_moment_widths_on_and_off_axis_and_orientation()
        {
            var engine = new Engine().Receive(TestFrame.Gaussian(SigmaX, SigmaY));
            Near(4 * SigmaX, engine.Value("d4Sigma_XM_"));
            Near(4 * SigmaY, engine.Value("d4Sigma_Ym_"));
            Near(2 * Math.Sqrt(2 * (SigmaX * SigmaX + SigmaY * SigmaY)), engine.Value("d4Sigma"));

            const double angle = 0.5;
            engine.Service<AxisIndicator>(ResultEngineInterfaces.IndicateOnAxis).OnAxis = false;
            engine.Receive(TestFrame.Gaussian(SigmaX, SigmaY, angle));
            Assert.Equal(angle, engine.Value("OrientationISO"), 3);
            Assert.Equal(angle, engine.Value("OrientationLegacy"), 3);
            Assert.Equal(angle, engine.Value("orientation"), 3);
            Near(4 * SigmaX, engine.Value("d4Sigma_XM_"));
            Near(4 * SigmaY, engine.Value("d4Sigma_Ym_"));
        }
    }
}
