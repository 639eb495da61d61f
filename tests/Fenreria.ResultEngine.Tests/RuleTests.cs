/*
 * Checks scheduling rules of the engine's calculations through their results. Producers run before
 * readers within one frame, and a calculation whose input is never produced stays empty. A
 * calculation that throws is cleared without stopping the rest. The BeamPeek calculations build a
 * caustic run from the z locations in frame metadata, and the settings container enforces a
 * registered range. Each test builds its own Engine, receives TestFrame images and reads results
 * by name.
 */
using System;
using System.Collections.Generic;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Xunit;

namespace Fenreria.ResultEngine.Tests
{
    /// <summary>
    /// The rules the jobs rest on: dependency order, missing and failing dependencies, and the
    /// BeamPeek calculations computed per frame.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Readers_are_computed_after_their_producers_on_the_same_frame()
        {
            // crossSectionArea (spatial library) reads BeamWidthX/Y of the static library, found
            // after it; computed in discovery order it would show the previous frame's widths.
            var engine = new Engine().Receive(TestFrame.Gaussian(8, 5));
            // The area of the first frame; the second frame must change it, which shows it is not
            // left at the previous widths.
            var first = engine.Value("crossSectionArea");
            engine.Receive(TestFrame.Gaussian(10, 6));

            Assert.NotEqual(first, engine.Value("crossSectionArea"));
            // This is the area of an ellipse with diameters x and y, πxy/4, from the same frame's
            // widths.
            Assert.Equal(engine.Value("BeamWidthX") * engine.Value("BeamWidthY") * Math.PI / 4, engine.Value("crossSectionArea"), 9);
            Assert.Equal(engine.Value("BeamWidthY") / engine.Value("BeamWidthX"), engine.Value("ellipticity"), 9);
        }

        [Fact]
        public void A_calculation_with_a_missing_dependency_has_no_values_and_the_others_do()
        {
            // The 1-D widths read d4Sigma1D_*, which no calculation produces.
            var engine = new Engine().Receive(TestFrame.Gaussian(8, 5));

            // Only the calculation that lacks its input has no value; BeamWidthX, computed in the
            // same pass, still equals the d4-sigma width.
            Assert.Null(engine.Result("BeamWidth1DX").Value);
            Assert.Equal(engine.Value("d4Sigma_XM_"), engine.Value("BeamWidthX"));
        }

        [Fact]
        public void A_calculation_that_throws_has_its_results_cleared_and_the_frame_goes_on()
        {
            var engine = new Engine().Receive(TestFrame.Gaussian(8, 5));
            // The result has a value on the first frame, so the checks below show it being
            // cleared, not just never set.
            Assert.NotNull(engine.Result("SigmaX2_OnAxis").Value);

            // A blank frame has no centroid, so the second moments throw on it.
            engine.Receive(new TestFrame(128, 128, (x, y) => 0));

            // The failure clears the throwing calculation and the results that read it,
            // d4Sigma_XM_ and BeamWidthX. Independent results such as the total of 0 and the frame
            // id of 7 are still produced.
            Assert.Null(engine.Result("SigmaX2_OnAxis").Value);
            Assert.Null(engine.Result("d4Sigma_XM_").Value);
            Assert.Null(engine.Result("BeamWidthX").Value);
            Assert.Equal(0, engine.Value("powerEnergyTotal"));
            Assert.Equal(7, engine.Value("frameInfoId"));
        }

        [Fact]
        public void BeamPeek_calculations_collect_the_run_from_the_frames_z_locations()
        {
            var engine = new Engine();
            // The calibration offsets are read by key; 0.5 and 0.2 enter the optical axis and the
            // alignments checked below.
            engine.Settings.AddSettings("CALIBRATION_OFFSETS", new PersistentStateDictionary { ["XOFFSET"] = 0.5, ["YOFFSET"] = 0.2, ["FOCALPLANEOFFSET"] = 1.0 });
            engine.Receive(TestFrame.Gaussian(8, 5).With(FrameMetadataKeys.ZLocation, 2.0));
            var total = engine.Value("powerEnergyTotal_PE_");
            var width = engine.Value("BeamWidth");
            // The second frame has the smaller z, 1.0, so the minimum z moves to it.
            engine.Receive(TestFrame.Gaussian(10, 6).With(FrameMetadataKeys.ZLocation, 1.0));

            Assert.Equal(1.0, engine.Value("zlocation"));
            Assert.NotEqual(total, engine.Value("PowerAtMinZ"));
            // PowerAtMinZ now equals the second frame's total, not the first frame's total
            // captured above.
            Assert.Equal(engine.Value("powerEnergyTotal_PE_"), engine.Value("PowerAtMinZ"));
            var run = (List<CausticDataPoint>)engine.Result("BPRun").OValue;
            // The run is ordered by z, not by arrival, and holds z times 1000, so 1.0 and 2.0
            // become 1000 and 2000.
            Assert.Equal(new[] { 1000.0, 2000.0 }, run.ConvertAll(p => p.ZLocation));
            // The point at 2000 came from the first frame; its width is that frame's BeamWidth
            // times 4.4.
            Assert.Equal(width * 4.4, run[1].BeamWidth, 9);

            // Alignment to the optical axis, in pixels of 2 x 4.4 µm.
            Assert.Equal(0.5, engine.Value("OpticalAxisX"));
            // centroidX is read through the trunk under the BuiltIn prefix, and its value through
            // the nullable Value.
            var centroid = (IResult)engine.Trunk.GetInterfaceX($"{ResultEngineInterfaces.BuiltIn}.centroidX");
            // The X offset is 0.5 × 1000 / 8.8 ≈ 56.82 pixels, minus the centroid; Y is centroidY
            // − (128 − 200 / 8.8) ≈ centroidY − 105.27.
            Assert.Equal(500 / 8.8 - centroid.Value.Value, engine.Value("XAlignment"), 9);
            Assert.Equal(engine.Value("centroidY") - (128 - 200 / 8.8), engine.Value("YAlignment"), 9);
        }

        [Fact]
        public void A_frame_without_a_beam_adds_no_point_to_the_run()
        {
            var engine = new Engine();
            engine.Receive(TestFrame.Gaussian(8, 5).With(FrameMetadataKeys.ZLocation, 2.0));
            var width = engine.Value("BeamWidth");

            // Blank frames: one at a new z, one at the z already in the run.
            engine.Receive(new TestFrame(128, 128, (x, y) => 0).With(FrameMetadataKeys.ZLocation, 1.0));
            // A blank frame at z 2.0 must not overwrite the point already stored at that z.
            engine.Receive(new TestFrame(128, 128, (x, y) => 0).With(FrameMetadataKeys.ZLocation, 2.0));

            var run = (List<CausticDataPoint>)engine.Result("BPRun").OValue;
            // Only the first frame's point remains, with its width times 4.4.
            Assert.Equal(new[] { 2000.0 }, run.ConvertAll(p => p.ZLocation));
            Assert.Equal(width * 4.4, run[0].BeamWidth, 9);
        }

        [Fact]
        public void Settings_container_starts_at_the_default_and_refuses_values_out_of_range()
        {
            var container = (ICalculationSettingsContainer)new Engine().Trunk.GetInterfaceX("ICalculationSettings");
            // The range is 0 to 2000 with a default of 1070; registering raises no change event,
            // as the recorded list shows.
            container.RegisterSetting(CalculationSetting.Create(ReservedProgrammableSettings.WAVELENGTH, new DoubleSettingValueDefinition(1070, 0, 2000), SettingAccessibility.ReadWrite));
            var changed = new List<CalculationSettingKey>();
            container.SettingChanged += (sender, args) => changed.Add(args.Key);

            Assert.True(container.TryGetSettingValue(ReservedProgrammableSettings.WAVELENGTH, out var wavelength));
            Assert.Equal(1070, wavelength);
            container.ChangeSettingValue(ReservedProgrammableSettings.WAVELENGTH, 532d);
            // 2500 lies outside the range, so ChangeSettingValue throws and the value stays 532.
            Assert.Throws<ArgumentOutOfRangeException>(() => container.ChangeSettingValue(ReservedProgrammableSettings.WAVELENGTH, 2500d));

            Assert.True(container.TryGetSettingValue(ReservedProgrammableSettings.WAVELENGTH, out wavelength));
            Assert.Equal(532, wavelength);
            // Only one event is recorded, for the accepted change to 532, and the refused value
            // raised none. The reserved key compares equal to a double-typed key named wavelength.
            Assert.Equal(new CalculationSettingKey[] { new CalculationSettingKey<double>("wavelength") }, changed);
        }
    }
}
