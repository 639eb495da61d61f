/*
 * Tests the ComLM power-meter core-logic trunk through the interfaces it hands out by
 * PowerMeterInterfaces key: the enumerator, select/connect, config and the meter itself. xUnit
 * creates a new instance for each test, so each test has its own trunk, and the constructor resets
 * SimulatedMeters.Devices to the defaults, which stops removed options and unplugged meters from
 * carrying over. Select finds a meter by serial and returns the connected IPowerMeter, and Streams
 * polls its readings. The tests cover listing, connecting, switching meters, unplugging, range and
 * wavelength changes, and restoring persisted state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Fenreria.TreePattern.Interfaces;
using MivelinLMMeasurementLib;
using Xunit;

namespace Mivelin.PowerMeter.ComLM.Tests
{
    /// <summary>
    /// The jobs of the power meter driver through its trunk, on the stand-in's simulated meters:
    /// 12345 (one thermal head, fixed wavelengths) and 67890 (a photodiode with editable
    /// wavelengths 400-1100 nm, and an energy head). One class, as the meters are shared state.
    /// </summary>
    public class ComLMTrunkTests : IDisposable
    {
        /// <summary>
        /// Disposed in Dispose at the end of each test.
        /// </summary>
        private readonly ComLMCoreLogicTrunk _trunk = new ComLMCoreLogicTrunk();

        public ComLMTrunkTests()
        {
            // New default devices undo any Options.Remove, Unplug or setting a previous test left
            // behind.
            SimulatedMeters.Devices = SimulatedMeters.DefaultDevices();
        }

        public void Dispose()
        {
            _trunk.Dispose();
        }

        /// <summary>
        /// Looks the interface up by the key's name and casts it; if the object is of another type
        /// the cast throws InvalidCastException.
        /// </summary>
        private T Get<T>(PowerMeterInterfaces key) => (T)_trunk.GetInterfaceX(key.ToString());

        /// <summary>
        /// Enumerates again on each call, so the list shows the current plug state.
        /// </summary>
        private IList<IPMInfo> Enumerate() => Get<IPowerMeterEnumerator>(PowerMeterInterfaces.POWERMETERENUMERATOR).EnumeratePowerMeters();

        /// <summary>
        /// Fetched anew on every access, not cached.
        /// </summary>
        private IPowerMeterSelectConnect SelectConnect => Get<IPowerMeterSelectConnect>(PowerMeterInterfaces.POWERMETERSELECTCONNECT);

        private IPowerMeterConfig Config => Get<IPowerMeterConfig>(PowerMeterInterfaces.POWERMETERCONFIG);

        private IPowerMeter Select(string serial)
        {
            // Single throws if no meter, or more than one, has this serial.
            SelectConnect.SelectPowerMeter(Enumerate().Single(m => m.SerialNumber == serial));
            return Get<IPowerMeter>(PowerMeterInterfaces.POWERMETER);
        }

        /// <summary>
        /// Returns true once a reading has the given units and a value within 1% of the expected
        /// one, polling every 10 ms for at most 3 s. For example, at 250 mW the tolerance is 2.5,
        /// so 248 passes and 247 does not.
        /// </summary>
        private static bool Streams(IPowerMeter meter, string units, double value)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 3000)
            {
                var reading = meter.Reading;
                if (reading.Units == units && Math.Abs(reading.Value - value) < value * 0.01)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        [Fact]
        public void Enumerates_the_meters_and_their_channels()
        {
            var meters = Enumerate();

            Assert.Equal(new[] { "12345", "67890" }, meters.Select(m => m.SerialNumber));
            Assert.Equal(new[] { "SimMeter", "SimMeter-2" }, meters.Select(m => m.ModelNumber));
            Assert.All(meters, m => Assert.Equal("Mivelin.PowerMeter.ComLM.dll", m.FileName));
            Assert.Equal(new[] { "Ch1 - Thermal" }, meters[0].ChannelInfo.Select(c => c.IDString));
            Assert.Equal(new[] { "Ch1 - Photodiode", "Ch2 - Pyroelectric" }, meters[1].ChannelInfo.Select(c => c.IDString));
            Assert.Equal(new[] { "SIM-PD3", "SIM-PE20" }, meters[1].ChannelInfo.Select(c => c.NameString));
            Assert.Equal("PE3001", meters[1].ChannelInfo[1].SerialNumber);
        }

        [Fact]
        public void Connects_on_auto_range_and_streams_watts_and_joules_with_their_prefix()
        {
            // Selecting also connects, and the meter starts on auto range.
            var meter = Select("67890");

            Assert.Equal("67890", SelectConnect.SelectedPowerMeterInfo.SerialNumber);
            Assert.Equal("AUTO", Config.Range);
            Assert.True(Streams(meter, "mW", 1.2));

            // Channel 1 is the second channel, the energy head, so the stream switches to
            // millijoules.
            meter.Channel = 1;
            Assert.True(Streams(meter, "mJ", 5));
        }

        [Fact]
        public void Selecting_another_meter_without_a_disconnect_streams_from_it_with_its_ranges()
        {
            Select("12345");
            // The first meter is never disconnected before the second is selected.
            var meter = Select("67890");

            Assert.Equal("67890", SelectConnect.SelectedPowerMeterInfo.SerialNumber);
            // These are the second meter's ranges; none of the first meter's are left over.
            Assert.Equal(new[] { "AUTO", "3.00mW", "300uW" }, Config.AvailableRanges);
            Assert.Equal("AUTO", Config.Range);
            Assert.True(Streams(meter, "mW", 1.2));
        }

        [Fact]
        public void A_head_without_a_range_list_still_streams_once_selected()
        {
            // Removes the range list from the first meter's only channel before it is selected.
            SimulatedMeters.Devices[0].Channels[0].Options.Remove("Range");

            var meter = Select("12345");

            Assert.Equal("12345", SelectConnect.SelectedPowerMeterInfo.SerialNumber);
            Assert.True(Streams(meter, "mW", 250));
        }

        [Fact]
        public void An_unplugged_meter_disconnects_and_connects_again_once_plugged()
        {
            var meter = Select("12345");
            Assert.True(Streams(meter, "mW", 250));

            // Once the meter is unplugged it disappears from the list, and its reading time must
            // not advance.
            SimulatedMeters.Unplug("12345");
            Assert.Equal(new[] { "67890" }, Enumerate().Select(m => m.SerialNumber));
            var last = meter.Reading.Time;
            Thread.Sleep(150);
            Assert.Equal(last, meter.Reading.Time);

            SimulatedMeters.Plug("12345");
            // Plugging the meter back in is not enough; it has to be selected again before it
            // streams.
            meter = Select("12345");
            Assert.True(Streams(meter, "mW", 250));
        }

        [Fact]
        public void Sets_range_and_wavelength_and_restores_the_saved_state()
        {
            Select("12345");
            var config = Config;
            var changes = new ChangeCounter();
            ((ISupportServerChange)config).AddCallback(changes);

            // A fixed-wavelength head offers only these listed wavelengths.
            Assert.Equal(new[] { "AUTO", "10.0W", "1.00W", "100mW" }, config.AvailableRanges);
            Assert.Equal(new[] { "355", "532", "633", "1064" }, config.AvailableWaveLengths);
            config.Range = "1.00W";
            config.WaveLength = "1064";
            Assert.Equal("1.00W", config.Range);
            Assert.Equal("1064", config.WaveLength);
            // Each setter fires exactly one callback of its kind.
            Assert.Equal(1, changes.Ranges);
            Assert.Equal(1, changes.Wavelengths);

            // The state is captured with 1.00W and 1064 set, and restoring it overwrites the later
            // AUTO and 532.
            var state = ((IPersistent)SelectConnect).GetState();
            config.Range = "AUTO";
            config.WaveLength = "532";
            ((IPersistent)SelectConnect).SetState(state);

            Assert.Equal("1.00W", config.Range);
            Assert.Equal("1064", config.WaveLength);
        }

        [Fact]
        public void An_editable_head_takes_a_wavelength_outside_its_list_within_its_limits()
        {
            Select("67890");

            // An editable head limits the value to its range of 400-1100 nm, so 1500 becomes 1100.
            Config.WaveLength = "1500";

            Assert.Equal("1100", Config.WaveLength);
        }

        [Fact]
        public void With_no_meter_present_nothing_is_listed_or_selected()
        {
            // The meter's info is taken while it is present, so that it can be used for a
            // selection after it is gone.
            var known = Enumerate()[0];
            SimulatedMeters.Unplug("12345");
            SimulatedMeters.Unplug("67890");

            Assert.Empty(Enumerate());
            // Selecting a meter that is no longer present leaves nothing selected, and GetState
            // then throws.
            SelectConnect.SelectPowerMeter(known);
            Assert.Null(SelectConnect.SelectedPowerMeterInfo);
            Assert.Throws<PowerMeterNotSelectedException>(() => ((IPersistent)SelectConnect).GetState());
        }

        [Fact]
        public void A_wavelength_a_fixed_head_refuses_leaves_the_wavelength_and_the_stream()
        {
            var meter = Select("12345");

            // 700 is not in the fixed list, so the wavelength stays at 633 and the stream keeps
            // running.
            Config.WaveLength = "700";

            Assert.Equal("633", Config.WaveLength);
            Assert.True(Streams(meter, "mW", 250));
        }

        [Fact]
        public void A_wavelength_that_is_no_number_leaves_an_editable_heads_stream_running()
        {
            var meter = Select("67890");
            Assert.True(Streams(meter, "mW", 1.2));

            // A value that is not a number leaves 633, and the advancing reading time shows the
            // stream was not stopped.
            Config.WaveLength = "nm";

            Assert.Equal("633", Config.WaveLength);
            var last = meter.Reading.Time;
            Thread.Sleep(150);
            Assert.NotEqual(last, meter.Reading.Time);
        }

        [Fact]
        public void A_head_without_a_wavelength_list_takes_a_wavelength_and_streams()
        {
            // With no wavelength list, the wavelength reads back as an empty string after a set,
            // yet the meter still streams.
            SimulatedMeters.Devices[0].Channels[0].Options.Remove("Wavelength");
            var meter = Select("12345");

            Config.WaveLength = "532";

            Assert.Equal("", Config.WaveLength);
            Assert.True(Streams(meter, "mW", 250));
        }

        /// <summary>
        /// Counts the range and wavelength change callbacks the config raises.
        /// </summary>
        private class ChangeCounter : IPowerMeterChange
        {
            public int Ranges;
            public int Wavelengths;

            public void RangeChange(object sender) => Ranges++;

            public void WavelengthChange(object sender) => Wavelengths++;
        }
    }
}
