/*
 * Each test makes a fresh Engine and may configure its services and calculation settings through
 * Service, Set and the trunk. It then passes one or more TestFrame images to Receive and reads
 * named results through Value and Result. The frames have closed-form answers: a rectangle with
 * one bright pixel, Gaussians with given sigmas and angle, and flat strips. Widths, centroids and
 * sums are therefore compared exactly or within a share. A later Receive on the same engine
 * replaces the results of the earlier frame, and one test shows that a setting change alone
 * recomputes the current frame.
 */
using System;
using System.Linq;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Settings;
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
        /// <summary>
        /// Gaussian sigmas in pixels shared by the tests; with 8 and 5 the d4-sigma widths are 32
        /// and 20.
        /// </summary>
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
            // The band is ±share × |expected|, so 1 % of 32 allows 31.68 to 32.32.
            Assert.InRange(actual, expected - Math.Abs(expected) * share, expected + Math.Abs(expected) * share);
        }

        [Fact]
        public void Power_and_energy_results_of_a_rectangle()
        {
            var engine = new Engine();
            var frame = Rectangle();
            // The 0.5 multiplier scales every power or energy result taken from the total, as the
            // halved expectations below show.
            var monitor = engine.Service<EnergyMonitor>(ResultEngineInterfaces.EnergyMonitor);
            monitor.Multiplier = 0.5;
            monitor.EMType = EnergyMonitorType.Energy;
            engine.Set(ProgrammableCalculationNames.AveragePulsePowerCalculationName, PulseSettings.PulseRate.ToString(), 1000d);
            // The expectation total / 10e-6 below shows that the pulse width of 10 is read in
            // microseconds.
            engine.Set(ProgrammableCalculationNames.PeakPulsePower, PulseSettings.PulseWidth.ToString(), 10d);
            engine.Set(ProgrammableCalculationNames.EfficiencyCalculationName, EfficiencySettings.EnergyMonitorType.ToString(), EnergyMonitorType.Energy);
            // The expected output equals the total below, so with the 0.5 multiplier the
            // efficiency comes out as 0.5.
            engine.Set(ProgrammableCalculationNames.EfficiencyCalculationName, EfficiencySettings.ExpectedOutput.ToString(), 204000 * 65536d);
            engine.Receive(frame);

            // The rectangle has 200 pixels, one of them 5000 instead of 1000, so 199000 + 5000 =
            // 204000 counts, times the factor 65536 the results carry. The centroid x is (200000 ×
            // 19.5 + 4000 × 25) / 204000 ≈ 19.608 and y is (200000 × 9.5 + 4000 × 12) / 204000 ≈
            // 9.549, where 4000 is the bright pixel's excess over the rectangle level.
            double total = (199 * 1000 + 5000) * 65536d, cx = (1000 * 200 * 19.5 + 4000 * 25) / 204000d, cy = (1000 * 200 * 9.5 + 4000 * 12) / 204000d;
            Assert.Equal(total, engine.Value("powerEnergyTotal"));
            Assert.Equal(5000 * 65536d, engine.Value("powerEnergyPeak"));
            // Pixels outside the rectangle are zero, so the minimum is 0.
            Assert.Equal(0, engine.Value("powerEnergyMin"));
            Assert.Equal(25, engine.Value("peakLocX"));
            Assert.Equal(12, engine.Value("peakLocY"));
            Assert.Equal(cx, engine.Value("centroidX"), 6);
            Assert.Equal(cy, engine.Value("centroidY"), 6);
            Assert.Equal(total / 2, engine.Value("powerEnergyTotal_PE_"));
            Assert.Equal(total / 2 / engine.Value("crossSectionArea"), engine.Value("avg_PE_Density"), 6);
            // Pulse rate 1000 times the halved total.
            Assert.Equal(total * 1000 * 0.5, engine.Value("avgPulsePower"), 6);
            Assert.Equal(total / 10e-6 * 0.5, engine.Value("peakPulsePower"), 1);
            Assert.Equal(0.5, engine.Value("efficiency"), 6);

            // The beam-width square about the centroid, turned by the orientation.
            double side = engine.Value("BeamWidth"), angle = engine.Value("Orientation_DoesNotForceOffAxis");
            // Pixel index i maps to x = i % 64 and y = i / 64 by integer division. Offsets from
            // the centroid are rotated by the orientation, and a pixel counts when both rotated
            // coordinates lie within half the side.
            var inSquare = Enumerable.Range(0, frame.Data.Length).Where(i =>
            {
                double dx = i % 64 - cx, dy = i / 64 - cy;
                return Math.Abs(dx * Math.Cos(angle) - dy * Math.Sin(angle)) <= side / 2 && Math.Abs(dx * Math.Sin(angle) + dy * Math.Cos(angle)) <= side / 2;
            }).Sum(i => (double)frame.Data[i]);
            // No precision is given, so BeamTotal must match this sum exactly.
            Assert.Equal(inSquare, engine.Value("BeamTotal"));
        }

        [Fact]
        public void Second_moment_widths_on_and_off_axis_and_orientation()
        {
            var engine = new Engine().Receive(TestFrame.Gaussian(SigmaX, SigmaY));
            // 4σ is 32 on x and 20 on y.
            Near(4 * SigmaX, engine.Value("d4Sigma_XM_"));
            Near(4 * SigmaY, engine.Value("d4Sigma_Ym_"));
            // The combined width is 2·sqrt(2(σx² + σy²)) = 2·sqrt(178) ≈ 26.68.
            Near(2 * Math.Sqrt(2 * (SigmaX * SigmaX + SigmaY * SigmaY)), engine.Value("d4Sigma"));

            const double angle = 0.5;
            // With OnAxis off, the rotated Gaussian still gives widths of 32 and 20 while all
            // three orientation results report 0.5 rad.
            engine.Service<AxisIndicator>(ResultEngineInterfaces.IndicateOnAxis).OnAxis = false;
            engine.Receive(TestFrame.Gaussian(SigmaX, SigmaY, angle));
            Assert.Equal(angle, engine.Value("OrientationISO"), 3);
            Assert.Equal(angle, engine.Value("OrientationLegacy"), 3);
            Assert.Equal(angle, engine.Value("orientation"), 3);
            Near(4 * SigmaX, engine.Value("d4Sigma_XM_"));
            Near(4 * SigmaY, engine.Value("d4Sigma_Ym_"));
        }
        [Fact]
        public void Knife_edge_moving_slit_and_smallest_slit_widths()
        {
            var engine = new Engine().Receive(TestFrame.Gaussian(SigmaX, SigmaY));

            // Error function: 16/84 % edges lie 0.9945 sigma from the centre (times 2), 10/90 %
            // edges 1.2816 sigma (times 1.561); a 13.5 % clip 2.001 sigma; 95.4 % lies within 2 sigma.
            foreach (var (axis, sigma) in new[] { ("XM", SigmaX), ("Ym", SigmaY) })
            {
                // For σ 8 the 16/84 width is 2 × 2 × 0.99446 × 8 ≈ 31.82 and the 10/90 width is
                // 1.561 × 2 × 1.28155 × 8 ≈ 32.01.
                Near(2 * 2 * 0.99446 * sigma, engine.Value($"knifeEdge1684_{axis}_"));
                Near(1.561 * 2 * 1.28155 * sigma, engine.Value($"knifeEdge1090_{axis}_"));
                // Slit widths get a looser 2 % band, around 32.02 and 31.93 for σ 8.
                Near(2 * 2.0012 * sigma, engine.Value($"movingSlit_{axis}_"), 0.02);
                Near(2 * 1.9954 * sigma, engine.Value($"smallestSlit954_{axis}_"), 0.02);
            }

            // A flat beam 20 pixels wide from the left edge: its first column counts too.
            engine.Receive(new TestFrame(64, 48, (x, y) => x < 20 && y >= 10 && y < 20 ? 1000 : 0));
            // 20 × 0.954 = 19.08 to nine places, so no share of the edge column at x = 0 may be
            // lost.
            Assert.Equal(20 * 0.954, engine.Value("smallestSlit954_XM_"), 9);
        }

        [Fact]
        public void Percent_of_peak_and_of_total_widths_and_smallest_apertures()
        {
            var engine = new Engine();
            // A 0.135 clip puts both the peak and the total contours on the 2σ ellipse; the
            // aperture share of 0.5 drives smallestAperatureProg.
            engine.Set(ProgrammableCalculationNames.PercentPeak, PercentPeakSettings.ClipPercent.ToString(), 0.135);
            engine.Set(ProgrammableCalculationNames.SmallestAperture, SmallestApertureSettings.SmallestApertureValue.ToString(), 0.5);
            engine.Receive(TestFrame.Gaussian(SigmaX, SigmaY));

            // 13.5 % of the peak, and the brightest pixels holding 86.5 % of the total, both lie
            // on the ellipse 2 sigma out; the diameters are of a circle of the ellipse's area.
            Near(4 * SigmaX, engine.Value("percentOfPeak_XM_"), 0.05);
            Near(4 * SigmaY, engine.Value("percentOfPeak_Ym_"), 0.05);
            // The equal-area circle of an ellipse with semi-axes 2σx and 2σy has a diameter of
            // 4·sqrt(σxσy) = 4·sqrt(40) ≈ 25.30.
            Near(4 * Math.Sqrt(SigmaX * SigmaY), engine.Value("percentOfPeak"), 0.02);
            Near(4 * SigmaX, engine.Value("percentOfTotal_XM_"), 0.05);
            Near(4 * SigmaY, engine.Value("percentOfTotal_Ym_"), 0.05);
            Near(4 * Math.Sqrt(SigmaX * SigmaY), engine.Value("percentOfTotal"), 0.02);

            // A round beam passes 86.5 % within 2 sigma and half within 1.1774 sigma.
            engine.Receive(TestFrame.Gaussian(6, 6));
            // For σ 6 the fixed 86.5 % aperture is 4 × 6 = 24, and the programmed half is 2 ×
            // 1.1774 × 6 ≈ 14.13.
            Near(4 * 6, engine.Value("smallestAperture865"), 0.02);
            Near(2 * 1.1774 * 6, engine.Value("smallestAperatureProg"), 0.02);
        }
        [Fact]
        public void Beam_width_basis_chooses_the_beam_widths_and_the_shape_follows()
        {
            var engine = new Engine().Receive(TestFrame.Gaussian(SigmaX, SigmaY));
            // With no basis set, the beam widths equal the d4-sigma widths exactly.
            Assert.Equal(engine.Value("d4Sigma_XM_"), engine.Value("BeamWidthX"));
            Assert.Equal(engine.Value("d4Sigma_Ym_"), engine.Value("BeamWidthY"));
            Assert.Equal(engine.Value("d4Sigma"), engine.Value("BeamWidth"));

            // Set under another spelling of the node and key, as the orientation reads them.
            engine.Set(ProgrammableCalculationNames.Beamwidth, BeamWidthBasisSettings.BeamWidthBasisType.ToString(), BeamWidthBasisType.KnifeEdge1090);
            // A new frame follows the basis change, and the widths are compared with that frame's
            // knife-edge results.
            engine.Receive(TestFrame.Gaussian(SigmaX, SigmaY));
            double x = engine.Value("knifeEdge1090_XM_"), y = engine.Value("knifeEdge1090_Ym_");
            Assert.Equal(x, engine.Value("BeamWidthX"));
            Assert.Equal(y, engine.Value("BeamWidthY"));
            Assert.Equal(engine.Value("knifeEdge1090"), engine.Value("BeamWidth"));
            // The shape results use the chosen widths, as an ellipse with diameters x and y: for x
            // ≈ 32.0 and y ≈ 20.0, the ellipticity is about 0.625, the eccentricity about 0.78 and
            // the area about 503.
            Assert.Equal(y / x, engine.Value("ellipticity"), 9);
            Assert.Equal(Math.Sqrt(x * x - y * y) / x, engine.Value("eccentricity"), 9);
            Assert.Equal(x * y * Math.PI / 4, engine.Value("crossSectionArea"), 9);
        }

        [Fact]
        public void Distances_to_the_crosshair_share_in_the_aperture_and_frame_information()
        {
            var engine = new Engine();
            var crosshair = engine.Service<Crosshair>(ResultEngineInterfaces.Crosshair);
            // Both use Manual tracking with the centres set here; the cursor sits (3, 4) from the
            // crosshair, so cursorCrossHairDistance is 5.
            crosshair.Center = new Point(10, 20);
            crosshair.Tracking = CrosshairTracking.Manual;
            var cursor = engine.Service<Cursor>(ResultEngineInterfaces.Cursor);
            cursor.Center = new Point(13, 24);
            cursor.Tracking = CrosshairTracking.Manual;
            var aperture = (IManualAperture)engine.Trunk.GetInterfaceX(ResultEngineInterfaces.ManualAperture.ToString());
            // A width of 0.5 and a centre of 0.25 of the 40-pixel width span columns 0 to 19, the
            // whole lit area.
            aperture.WidthPercent = 0.5;
            aperture.CenterXPercent = 0.25;
            aperture.IsEnabled = true;
            var frame = new TestFrame(40, 30, (x, y) => x < 10 ? 100 : x < 20 ? 300 : 0);
            engine.Receive(frame);

            // The aperture holds the left half: 100 counts in columns 0-9 and 300 in 10-19.
            Assert.Equal(4.5 * 0.25 + 14.5 * 0.75, engine.Value("centroidX"), 9);
            // Per row the left block holds 1000 counts and the right one 3000, weights 0.25 and
            // 0.75, so centroidX = 1.125 + 10.875 = 12.0. With centroidY at 14.5, the middle of 30
            // rows, the distance to (10, 20) is sqrt(4 + 30.25) ≈ 5.85.
            Assert.Equal(Math.Sqrt(Math.Pow(engine.Value("centroidX") - 10, 2) + Math.Pow(14.5 - 20, 2)), engine.Value("centroidCrossHairDistance"), 9);
            Assert.Equal(5, engine.Value("cursorCrossHairDistance"), 9);
            // All counts lie inside the aperture, so the share is 1.
            Assert.Equal(1, engine.Value("percentInAperture"), 9);

            // A centre of 0.125 and a width of 0.25 cover columns 0 to 9, which hold 1000 of the
            // 4000 counts per row, so the share drops to 0.25.
            aperture.WidthPercent = 0.25;
            aperture.CenterXPercent = 0.125;
            engine.Receive(frame);
            Assert.Equal(0.25, engine.Value("percentInAperture"), 9);

            // The frame-information results echo the TestFrame's own metadata; the timestamp is
            // compared as its ToBinary value.
            Assert.Equal(frame.TimeStamp.ToBinary(), engine.Value("frameInfoTimestamp"));
            Assert.Equal(2 * 4.4, engine.Value("frameInfoPixelScale"), 9);
            Assert.Equal(12.5, engine.Value("frameInfoExposure"));
            // The test frame carries no gain, so that result has no value.
            Assert.Null(engine.Result("frameInfoGain").Value);
            Assert.Equal(TestFrame.Shift, engine.Value("Shift"));
            Assert.Equal("test", engine.Result("frameInfoComment").OValue);
            Assert.Equal("---", engine.Result("frameInfoMultitap").OValue);
            Assert.Equal(40, engine.Value("frameInfoWidth"));
            Assert.Equal(16, engine.Value("frameInfoOffsetX"));
            Assert.Equal(7, engine.Value("frameInfoId"));
        }

        [Fact]
        public void Calculations_follow_the_application()
        {
            var general = new Engine();
            // The engine made without an application type has pulse power and frame information,
            // with the timestamp shown.
            Assert.NotNull(general.Result("peakPulsePower"));
            Assert.NotNull(general.Result("frameInfoWidth"));
            Assert.False(general.Result("frameInfoTimestamp").IsHidden);

            // An Industrial engine has no peakPulsePower result at all, so Result returns null,
            // and it keeps peakLocX hidden.
            Assert.Null(new Engine(ApplicationTypes.Industrial).Result("peakPulsePower"));
            Assert.True(new Engine(ApplicationTypes.Industrial).Result("peakLocX").IsHidden);

            // FrameInfo is allowed only for these applications, and FrameInfoFull (derived from it)
            // disallowed there.
            var spectrometer = new Engine(ApplicationTypes.OSA90FE);
            Assert.Null(spectrometer.Result("frameInfoWidth"));
            Assert.True(spectrometer.Result("frameInfoTimestamp").IsHidden);
        }

        [Fact]
        public void A_setting_change_recalculates_the_current_frame()
        {
            var engine = new Engine().Receive(TestFrame.Gaussian(SigmaX, SigmaY));
            var width = engine.Value("percentOfTotal_XM_");
            var area = engine.Value("crossSectionArea");

            // No Receive follows these setting changes; the engine must recompute the frame it
            // already holds for the checks below to pass.
            engine.Set(ProgrammableCalculationNames.PercentTotalClip, PercentTotalClipSettings.PercentTotalClipValue.ToString(), 0.5);
            engine.Set(ProgrammableCalculationNames.BeamWidthBasis, BeamWidthBasisSettings.BeamWidth.ToString(), BeamWidthBasisType.Percent);

            // Half the total lies within 1.1774 sigma.
            Near(2 * 1.1774 * SigmaX, engine.Value("percentOfTotal_XM_"), 0.1);
            // Half the total lies within 2 × 1.1774 × 8 ≈ 18.84 pixels, which is narrower than the
            // width read before the change.
            Assert.True(engine.Value("percentOfTotal_XM_") < width);
            Assert.Equal(engine.Value("percentOfTotal_XM_"), engine.Value("BeamWidthX"));
            // crossSectionArea follows BeamWidthX, which now follows the percent basis, so the
            // area changes too.
            Assert.NotEqual(area, engine.Value("crossSectionArea"));
        }
    }
}
