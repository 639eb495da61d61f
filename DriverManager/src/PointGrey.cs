/*
 * Point Grey product, listed directly in App, and the base for M2 and ModeCheck, which inherit its
 * bundled version, installer name, folder and console service restart. It keeps the default
 * removal before upgrade.
 */
using System;
using DriverManager.Properties;

namespace DriverManager
{
	public class PointGrey : CameraSeries
	{
		private static readonly Version VERSION = new Version("2.12.2");
		private const string PGR_SETUP_EXE = "WelroTro.exe";
		private const string RELATIVE_PATH = "PointGrey";
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		private const string DISPLAYNAME = "Point Grey";
		private readonly string BASETEXT = Resources.PointGreyDetailText;

        public PointGrey(MainWindow window) : base(window, VERSION)
		{
		}

		public override string DisplayName => DISPLAYNAME;
		public override string BaseText => BASETEXT;
		public override PlatformBitness SupportedPlatformBitness => BITNESS;
		public override string InstallationEntry => PGR_SETUP_EXE;
		protected override Uri GetImageUri()
		{
			return new Uri("/DriverManager;component/Resources/Images/GRAS20.png", UriKind.Relative);
		}

		public override string RelativePath => RELATIVE_PATH;
		public override bool RestartConsoleService => true;
	}
}
