/*
 * Builds an engine of the BeamPeek application type with a registered wavelength setting and feeds
 * it Gaussian frames tagged with z locations. It then checks the fitted caustic results against
 * closed-form values. Receive turns a full width in micrometres into a pixel sigma, and Near
 * compares each result within a share of the expected value.
 */
using System;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Xunit;

namespace Fenreria.ResultEngine.Tests
{
    /// <summary>
    /// The caustic fit of a BeamPeek run: frames tagged with their z location (mm), widths of
    /// 4.4 µm pixels.
    /// </summary>
    public class CausticFitTests
    {
        private static Engine BeamPeekEngine(double wavelength)
        {
            var engine = new Engine(ApplicationTypes.BeamPeek);
            var container = engine.Service<ICalculationSettingsContainer>(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER);
            // The wavelength must be registered, with default 1070 and range 0 to 2000, before
            // ChangeSettingValue can set it for this run.
            container.RegisterSetting(CalculationSetting.Create(ReservedProgrammableSettings.WAVELENGTH, new DoubleSettingValueDefinition(1070, 0, 2000), SettingAccessibility.ReadWrite));
            container.ChangeSettingValue(ReservedProgrammableSettings.WAVELENGTH, wavelength);
            return engine;
        }

        private static void Receive(Engine engine, double z, double widthUm)
        {
            // A full width of four sigma over 4.4 µm pixels: a 100 µm waist gives a sigma of 100 /
            // 4 / 4.4 ≈ 5.68 pixels.
            var sigma = widthUm / 4 / 4.4;
            engine.Receive(TestFrame.Gaussian(sigma, sigma).With(FrameMetadataKeys.ZLocation, z));
        }

        private static void Near(double expected, double actual, double share = 0.01)
        {
            // The band scales with |expected|: for expected 100 and share 0.01 it is 99 to 101,
            // and an expected zero allows only exactly zero.
            Assert.InRange(actual, expected - Math.Abs(expected) * share, expected + Math.Abs(expected) * share);
        }

        [Fact]
        public void A_run_along_a_known_caustic_gives_its_waist_divergence_and_M2()
        {
            // Full widths: waist 100 µm at z = 20 mm, M² 1.5 at 532 nm.
            const double w0 = 100, z0 = 20, m2 = 1.5, wavelength = 532;
            // Full far-field divergence in radians: 4 × 532 × 1.5 / (π × 100) / 1000 ≈ 0.01016,
            // because nm over µm gives milliradians.
            var theta = 4 * wavelength * m2 / (Math.PI * w0) / 1000;
            var engine = BeamPeekEngine(wavelength);
            // Widths follow the hyperbola sqrt(w0² + (θ·Δz)²), with Δz in mm times 1000 to give
            // µm; at z = 5 that is sqrt(10000 + 152.4²) ≈ 182 µm.
            foreach (var z in new[] { 5.0, 10, 15, 20, 25, 30, 35 })
                Receive(engine, z, Math.Sqrt(w0 * w0 + Math.Pow(theta * (z - z0) * 1000, 2)));

            Near(w0, engine.Value("w02"));
            Assert.Equal(z0, engine.Value("z02"), 1);
            Near(theta, engine.Value("theta02"));
            // The Rayleigh range in mm is 100 / 0.01016 / 1000 ≈ 9.84.
            Near(w0 / theta / 1000, engine.Value("rayleigh"));
            Near(m2, engine.Value("bpM2"));
            Near(1 / m2, engine.Value("bpk"));
            Near(m2 * wavelength / 1000 / Math.PI, engine.Value("bpp"));
            // A waist radius of 50 µm times 1e-4 is 0.005 cm, so the area is π × 0.005² ≈ 7.85e-5
            // cm².
            Near(engine.Value("PowerAtMinZ") / (Math.PI * Math.Pow(w0 / 2 * 1e-4, 2)), engine.Value("powerDensityWaist"));
        }

        [Fact]
        public void The_fit_needs_three_points_on_a_caustic_that_opens()
        {
            var engine = BeamPeekEngine(1064);
            Receive(engine, 10, 120);
            Receive(engine, 20, 140);
            // Two points are too few for the fit, so the waist has no value yet.
            Assert.Null(engine.Result("w02").Value);

            // Squared widths that bend down have no waist.
            Receive(engine, 30, 120);
            // The squared widths 14400, 19600 and 14400 give a fit with no minimum, so every
            // caustic result stays empty, not only the waist.
            foreach (var name in new[] { "w02", "z02", "theta02", "rayleigh", "bpM2", "bpk", "bpp", "powerDensityWaist" })
                Assert.Null(engine.Result(name).Value);
        }
    }
}
