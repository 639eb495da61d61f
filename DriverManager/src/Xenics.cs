using System;

namespace DriverManager
{
	/// <summary>
	/// Has no bundled installer: the null path and entry make ExecuteDriverInstallation return an
	/// error result. No product name in EnumerateInstalledDrivers maps to it. OpenPDF opens the
	/// XEVA user notes for it.
	/// </summary>
	public class Xenics : CameraSeries
	{
		#region Constant Declarations
        /// <summary>Xenics is supported in 32bit and 64bit implementations</summary>
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        /// <summary>Display name for this Camera Series</summary>
        private const string DISPLAYNAME = "Xenics XEVA";
        #endregion

        #region Properties

        /// <summary>Display name to be used in the drivers list</summary>
        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;
		/// <summary>Installer File Name</summary>
		public override string InstallationEntry => null;
		/// <summary>Folder Path for Embedded Installers</summary>
		public override string RelativePath => null;
        #endregion

        private readonly string BASETEXT = DriverManager.Properties.Resources.XenicsDetailText;

        /// <summary>
        /// Constructor
        /// </summary>
        public Xenics(MainWindow window)
			: base(window, null)
		{ }

		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/XEVA.png", UriKind.Relative);
		}
	}
}
