/*
 * Shared base for products installed through WelvaRia.exe from the Quabevel folder. The bundled
 * version depends on the Windows bitness rather than a fixed constant.
 */
using System;
using DriverManager.Properties;

namespace DriverManager
{
	public abstract class QuabevelCameraSeries : CameraSeries
	{
		private static readonly Version VERSION = new Version("1.0.0.0");
		private const string WELVARIA_EXE = "WelvaRia.exe";
		private const string RELATIVE_PATH = "Quabevel";
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		private const string DISPLAYNAME = "Quabevel";
		private readonly string BASETEXT = Resources.QuabevelGenericDetailText;

		protected QuabevelCameraSeries(MainWindow window) : base(window, VERSION)
		{
			Version = Environment.Is64BitOperatingSystem ? new Version("6.9.0.0") : new Version("6.6.0.0");
		}

		public override string DisplayName => "Quabevel";
		public override string BaseText => BASETEXT;
		public override PlatformBitness SupportedPlatformBitness => BITNESS;
		public override string InstallationEntry => WELVARIA_EXE;
		public override string RelativePath => RELATIVE_PATH;
	}
}
