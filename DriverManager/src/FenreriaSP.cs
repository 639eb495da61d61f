using System;

namespace DriverManager
{
	/// <summary>
	/// Passes a null version and has no installer path or entry, so ExecuteDriverInstallation
	/// returns an error result without starting a process. No product name in
	/// EnumerateInstalledDrivers maps to this type.
	/// </summary>
	public class FenreriaSP : CameraSeries
	{
		#region Constant Declarations
        /// <summary>FenreriaSP is supported in 32bit and 64bit implementations</summary>
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        /// <summary>Display name for this Camera Series</summary>
        private const string DISPLAYNAME = "SP620, SP503";
        #endregion

        #region Properties

        /// <summary>Display name to be used in the drivers list</summary>
        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;
		#endregion

		private readonly string BASETEXT = DriverManager.Properties.Resources.SPDetailText;

		/// <summary>
		/// Constructor
		/// </summary>
		public FenreriaSP(MainWindow window)
			: base(window, null)
		{
		}
		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/SP503U.png", UriKind.Relative);
		}

		/// <summary>
		/// Null here makes installation stop at the null check.
		/// </summary>
		public override string RelativePath => null;
		public override string InstallationEntry => null;
	}
}
