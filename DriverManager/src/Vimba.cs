using System;
using System.IO;

namespace DriverManager
{
	/// <summary>
	/// Abstract base for the Vimba series. Installs pass "-i &lt;log folder&gt;" to VimbaSetup.exe,
	/// and removal runs it with "-u". EnumerateInstalledDrivers updates only the first series in
	/// the list whose immediate base is Vimba.
	/// </summary>
	public abstract class Vimba : CameraSeries
	{
		#region Constant Declarations
		private const string VIMBA_SETUP_EXE = "VimbaSetup.exe";
		private static readonly Version VERSION = new Version("6.0.0");
		private const string RELATIVE_PATH = "Vimba";
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		private const string DISPLAYNAME = "Vimba";
		#endregion

		#region Properties

		/// <summary>Display name to be used in the drivers list</summary>
		public override string DisplayName => "Vimba";
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;
		/// <summary>Folder Path for Embedded Installers</summary>
		public override string RelativePath => "Vimba";
		/// <summary>Installer File Name</summary>
		public override string InstallationEntry => VIMBA_SETUP_EXE;
        /// <summary>
        /// Used only after an install whose exit code is 0 or reboot-required.
        /// </summary>
        public override bool RestartConsoleService => true;
        public override string BaseText => BASETEXT;
        #endregion

        /// <summary>
        /// Set before the base constructor runs. A subclass that overrides BaseText replaces this
        /// text.
        /// </summary>
        private readonly string BASETEXT = DriverManager.Properties.Resources.VimbaGenericDetailText;

        /// <summary>
        /// Constructor
        /// </summary>
        public Vimba(MainWindow window) : base(window, VERSION)
		{}
		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/Vimba.png", UriKind.Relative);
		}
	}
}
