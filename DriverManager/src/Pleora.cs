/*
 * Shared base for products installed with the Pleora package. It fixes the bundled version, the
 * installer file name and the folder, and requests a console service restart. Upgrades install
 * over the existing driver without removing it first.
 */
using System;
using DriverManager.Properties;

namespace DriverManager
{
	public abstract class Pleora : CameraSeries
	{
	    private static readonly Version VERSION = new Version("4.1.7.3988");
        private const string PLEORA_SETUP_EXE = "PleoraSetup.exe";
		private const string RELATIVE_PATH = "Pleora";
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		private const string DISPLAYNAME = "Pleora";
		private readonly string BASETEXT = Resources.PleoraGenericDetailText;

	    public override bool RestartConsoleService => true;

	    protected Pleora(MainWindow window) : base(window, VERSION)
		{
		}

		public override string DisplayName => "Pleora";
		public override string BaseText => BASETEXT;
		public override PlatformBitness SupportedPlatformBitness => BITNESS;
	    /// <summary>
	    /// False makes CameraSeries.Upgrade and UpgradeAsync skip ExecuteSelectedRemoval and go
	    /// straight to the installation.
	    /// </summary>
	    public override bool RemoveBeforeUpgrade { get; } = false;
        public override string InstallationEntry => PLEORA_SETUP_EXE;
		public override string RelativePath => RELATIVE_PATH;
	}
}
