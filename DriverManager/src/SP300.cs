using System;

namespace DriverManager
{
	/// <summary>
	/// A direct PointGrey subclass. EnumerateInstalledDrivers marks it installed when a FlyCap2 or
	/// PGRCameraDriverInstallation product is found.
	/// </summary>
	public class SP300 : PointGrey
	{
		#region Constant Declarations
		/// <summary>SP300 is supported in 32bit and 64bit implementations</summary>
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		/// <summary>Display name for this Camera Series</summary>
		private const string DISPLAYNAME = "SP300, SP920g";
		#endregion

		#region Properties

		/// <summary>Display name to be used in the drivers list</summary>
		public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;
		#endregion

		/// <summary>
		/// Instance field initializers run before the base constructor, so BASETEXT is already set
		/// if the base reads BaseText.
		/// </summary>
		private readonly string BASETEXT = DriverManager.Properties.Resources.SP300DetailText;
    
		/// <summary>
		/// Constructor
		/// </summary>
		public SP300(MainWindow window)
			: base(window)
		{
		}
		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/SP300.png", UriKind.Relative);
		}
	}
}
