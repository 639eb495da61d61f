// Stands in for the vendor's COM measurement library: the simulated USB power meters it drives.
// Which meters exist, their channels, ranges, wavelengths and modes are this stand-in's own
// configuration; a program or test replaces Devices to change it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivelinLMMeasurementLib
{
    /// <summary>
    /// One choice list of a channel (ranges, wavelengths, modes …) and its selected entry.
    /// </summary>
    public class OptionList
    {
        public OptionList(int index, params string[] items)
        {
            Index = index;
            Items = items.ToList();
        }

        public List<string> Items { get; }

        public int Index { get; set; }
    }

    /// <summary>
    /// A sensor head on one channel of a meter. Value is what it measures, in W, or in J when the
    /// selected measurement mode is "Energy".
    /// </summary>
    public class SimulatedChannel
    {
        public string SensorSerial { get; set; }
        public string HeadType { get; set; }
        public string HeadName { get; set; }
        public double Value { get; set; }

        /// <summary>
        /// Whether wavelength entries may be edited, within MinWavelength..MaxWavelength (nm).
        /// </summary>
        public bool WavelengthsModifiable { get; set; }
        public int MinWavelength { get; set; }
        public int MaxWavelength { get; set; }

        /// <summary>
        /// Choice lists by name: "Range", "Wavelength", "MeasurementMode", "Diffuser", "Filter",
        /// "PulseLength", "Threshold", "ExtTrigOnOff". A missing list makes its calls fail.
        /// </summary>
        public Dictionary<string, OptionList> Options { get; } = new Dictionary<string, OptionList>();

        /// <summary>
        /// Stream mode (0 continuous, 2 burst) and burst length, as ConfigureStreamMode sets them.
        /// </summary>
        internal int StreamMode { get; set; }
        internal int BurstLength { get; set; }
    }

    /// <summary>
    /// A USB power meter; a null entry in Channels is an empty connector.
    /// </summary>
    public class SimulatedMeter
    {
        public string Serial { get; set; }
        public string Model { get; set; }
        public string RomVersion { get; set; } = "1.00";
        public bool Plugged { get; set; } = true;
        public List<SimulatedChannel> Channels { get; } = new List<SimulatedChannel>();
    }

    /// <summary>
    /// The meters on the simulated USB bus.
    /// </summary>
    public static class SimulatedMeters
    {
        internal static readonly object Sync = new object();

        public static List<SimulatedMeter> Devices { get; set; } = DefaultDevices();

        /// <summary>
        /// Raised after Plug or Unplug; every library object passes it on as PlugAndPlay.
        /// </summary>
        internal static event Action<SimulatedMeter> PlugAndPlay;

        /// <summary>
        /// A one-channel thermal meter with the serial the instrument simulator reports (12345),
        /// and a two-channel meter: a photodiode with editable wavelengths and an energy head.
        /// </summary>
        public static List<SimulatedMeter> DefaultDevices()
        {
            var thermal = new SimulatedChannel { SensorSerial = "TH1001", HeadType = "Thermal", HeadName = "SIM-TH10", Value = 0.25 };
            thermal.Options["Range"] = new OptionList(1, "AUTO", "10.0W", "1.00W", "100mW");
            thermal.Options["Wavelength"] = new OptionList(2, "355", "532", "633", "1064");
            thermal.Options["MeasurementMode"] = new OptionList(0, "Power", "Energy");
            thermal.Options["ExtTrigOnOff"] = new OptionList(0, "Off", "On");

            var diode = new SimulatedChannel { SensorSerial = "PD2001", HeadType = "Photodiode", HeadName = "SIM-PD3", Value = 0.0012, WavelengthsModifiable = true, MinWavelength = 400, MaxWavelength = 1100 };
            diode.Options["Range"] = new OptionList(0, "AUTO", "3.00mW", "300uW");
            diode.Options["Wavelength"] = new OptionList(0, "633", "780", "905");
            diode.Options["MeasurementMode"] = new OptionList(0, "Power");

            var pyro = new SimulatedChannel { SensorSerial = "PE3001", HeadType = "Pyroelectric", HeadName = "SIM-PE20", Value = 0.005 };
            pyro.Options["Range"] = new OptionList(0, "AUTO", "20.0mJ", "2.00mJ");
            pyro.Options["Wavelength"] = new OptionList(1, "532", "1064");
            pyro.Options["MeasurementMode"] = new OptionList(0, "Energy");
            pyro.Options["PulseLength"] = new OptionList(0, "30us", "1ms");

            var first = new SimulatedMeter { Serial = "12345", Model = "SimMeter" };
            first.Channels.Add(thermal);
            var second = new SimulatedMeter { Serial = "67890", Model = "SimMeter-2" };
            second.Channels.Add(diode);
            second.Channels.Add(pyro);
            return new List<SimulatedMeter> { first, second };
        }

        /// <summary>
        /// Pulls the meter out: its streams stop and its calls fail until it is plugged again.
        /// </summary>
        public static void Unplug(string serial) => SetPlugged(serial, false);

        public static void Plug(string serial) => SetPlugged(serial, true);

        private static void SetPlugged(string serial, bool plugged)
        {
            SimulatedMeter meter;
            lock (Sync)
            {
                meter = Devices.First(m => m.Serial == serial);
                meter.Plugged = plugged;
            }
            PlugAndPlay?.Invoke(meter);
        }
    }
}
