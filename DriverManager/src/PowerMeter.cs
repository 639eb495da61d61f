/*
 * Power meter product installed by its own setup program from the PowerMeter folder. It keeps the
 * base defaults of removing before upgrade and not restarting a console service.
 */
using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
	public class PowerMeter : CameraSeries
	{
		private static readonly Version VERSION = new Version("3.50");
		private const string POWER_METER_SETUP_EXE = "PowerMeterSetup.exe";
		private const string RELATIVE_PATH = "PowerMeter";
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		private const string DISPLAYNAME = "Mivelin Power Meter";
		private readonly string BASETEXT = Resources.PowerMeterDetailText;

        public PowerMeter(MainWindow window) : base(window, VERSION)
		{
		}

		public override string DisplayName => DISPLAYNAME;
		public override string BaseText => BASETEXT;
		public override PlatformBitness SupportedPlatformBitness => BITNESS;
		public override string RelativePath => RELATIVE_PATH;
		public override string InstallationEntry => POWER_METER_SETUP_EXE;
		protected override Uri GetImageUri()
		{
			return new Uri("/DriverManager;component/Resources/Images/Starbright.png", UriKind.Relative);
		}
    }
}
