/*
 * Each test starts from a rig already connected at start-up and reaches the wavelength and
 * beam-width basis configs on the trunk by key. It changes a value and checks where the change
 * lands: the device, the power-meter config, the result engine's calculation settings, the error
 * log, and any router added as a callback. The last test takes the trunk's state, changes values,
 * restores the state and reads the values back. CalculationWavelength is the shared way to read
 * the wavelength the result engine calculates with.
 */
using System.Linq;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeekCommon.Routers;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeek.Tests
{
    /// <summary>
    /// Wavelength and beam-width basis through their configs, and the trunk's saved settings
    /// state, with the instrument simulator connected at start-up.
    /// </summary>
    [Collection("BeamPeek trunk")]
    public class SettingsTests
    {
        private static double CalculationWavelength(BeamPeekRig rig)
        {
            // The bool from TryGetSettingValue is ignored, so a missing setting would read as 0, a
            // value no assertion here expects.
            rig.ResultEngine.GetInterface<ICalculationSettingsContainer>("RESULT_SETTINGS_CONTAINER")
                .TryGetSettingValue(ReservedProgrammableSettings.WAVELENGTH, out double wavelength);
            return wavelength;
        }

        [Fact]
        public void A_wavelength_set_through_the_config_reaches_device_power_meter_and_calculation_setting()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var config = rig.Trunk.GetInterface<IWavelengthConfig>("WAVELENGTH_CONFIG");
                var changes = 0;
                var router = new WavelengthRouter();
                // The router counts change events, and one config set must give exactly one event.
                router.WavelengthChange += s => changes++;
                config.AddCallback(router);

                Assert.True(config.ConfigurationIsAvailable);
                Assert.Equal(660, config.Wavelength);
                // Before the change the meter holds 633 while the instrument holds 660, so the
                // meter keeps a value of its own. The 1050 set below reaches it as 1064, not 1050.
                Assert.Equal("633", rig.PowerMeterConfig.WaveLength);

                config.Wavelength = 1050;

                Assert.Equal(1050, config.Wavelength);
                Assert.Equal("1050", rig.Device.Wavelength);
                Assert.Equal("1064", rig.PowerMeterConfig.WaveLength);
                Assert.Equal(1050, CalculationWavelength(rig));
                Assert.Equal(1, changes);
                Assert.Equal(0, rig.ErrorLog.Count);
            }
        }

        /// <summary>
        /// 420–720 nm and 1000–1100 nm: a value outside is logged and taken at the nearest edge; no
        /// value is taken while no instrument is connected.
        /// </summary>
        [Fact]
        public void A_wavelength_outside_the_ranges_is_moved_to_the_nearest_edge_and_none_is_taken_without_an_instrument()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var config = rig.Trunk.GetInterface<IWavelengthConfig>("WAVELENGTH_CONFIG");

                // 800 lies in the gap between 720 and 1000. It is 80 from 720 and 200 from 1000,
                // so it is taken as 720 and logged.
                config.Wavelength = 800;
                Assert.Equal(720, config.Wavelength);
                Assert.Equal("720", rig.Device.Wavelength);
                Assert.Equal(ErrorID.WavelengthOutOfRange, rig.ErrorLog.LastError.Err);

                // 1200 is above 1100, the top of the upper range, so it is taken as 1100. Its log
                // entry brings the count to two.
                config.Wavelength = 1200;
                Assert.Equal(1100, config.Wavelength);
                Assert.Equal(2, rig.ErrorLog.Count);

                rig.Connector.Disconnect();
                // With no instrument connected the config is unavailable and the 500 is dropped.
                // Both the config and the calculation setting stay at 1100.
                config.Wavelength = 500;

                Assert.False(config.ConfigurationIsAvailable);
                Assert.Equal(1100, config.Wavelength);
                Assert.Equal(1100, CalculationWavelength(rig));
            }
        }

        /// <summary>
        /// The instrument's basis is taken at connect; a basis chosen is stored in the result
        /// engine's settings, tells the listeners and, for percent of peak, resets its clip.
        /// </summary>
        [Fact]
        public void The_beam_width_basis_follows_the_instrument_and_a_choice_reaches_the_settings_and_listeners()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var config = rig.Trunk.GetInterface<IBeamwidthBasisConfig>("BEAMWIDTH_BASIS_CONFIG");
                var changes = 0;
                var router = new BeamwidthBasisRouter();
                router.BeamwidthBasisChange += s => changes++;
                config.AddCallback(router);

                // D4Sigma is the basis the connected simulator hands over at connect.
                Assert.Equal(BeamWidthBasisType.D4Sigma, config.BeamwidthBasis);
                Assert.True(config.ConfigurationIsAvailable);

                config.BeamwidthBasis = BeamWidthBasisType.PercentOfPeak;

                Assert.Equal(BeamWidthBasisType.PercentOfPeak, config.BeamwidthBasis);
                Assert.Equal(1, changes);
                // The clip percent is read from the PercentPeak settings in the rig's settings
                // store, where choosing that basis reset it.
                Assert.Equal(0.135, rig.Settings.GetSettings(ProgrammableCalculationNames.PercentPeak.ToString())[PercentPeakSettings.ClipPercent.ToString()]);
            }
        }

        [Fact]
        public void The_trunk_state_brings_back_the_wavelength_and_the_result_engine_settings()
        {
            using (var rig = BeamPeekRig.Connected())
            {
                var config = rig.Trunk.GetInterface<IWavelengthConfig>("WAVELENGTH_CONFIG");
                config.Wavelength = 1064;
                // The state is taken after 1064 is set, so it holds 1064, and it is tagged with
                // the BeamPeek application type.
                var state = rig.Trunk.GetState();
                Assert.Equal(ApplicationTypes.BeamPeek, state[ApplicationVersionState.ApplicationType.ToString()]);

                config.Wavelength = 450;
                rig.Settings.AddSettings("CALIBRATION_OFFSETS", new PersistentStateDictionary { ["XOFFSET"] = 9.0 });
                // Both changes made after the state was taken are undone by SetState: the
                // wavelength of 450 and the added XOFFSET of 9.0.
                rig.Trunk.SetState(state);

                Assert.Equal(1064, config.Wavelength);
                Assert.Equal("1064", rig.Device.Wavelength);
                // The X axis result comes back as 3.5 from the restored settings, not as the 9.0
                // written before the restore.
                Assert.Equal(3.5, rig.ResultEngine.GetInterface<IResult>("Results.OpticalAxisX").Value);
            }
        }
    }
}
