using System;

namespace DriverManager
{
	/// <summary>
	/// Detected through the FlyCap2 or PGRCameraDriverInstallation products. These only reach
	/// classes whose immediate base type is PointGrey.
	/// </summary>
	public class SP92X : PointGrey
	{
		#region Constant Declarations
		/// <summary>SP92X is supported in 32bit and 64bit implementations</summary>
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		/// <summary>Display name for this Camera Series</summary>
		private const string DISPLAYNAME = "SP920, SP920s";
		#endregion

		#region Properties

		/// <summary>Display name to be used in the drivers list</summary>
		public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;
		#endregion

		/// <summary>
		/// Set before the base constructor runs, because field initializers precede the base call.
		/// </summary>
		private readonly string BASETEXT = DriverManager.Properties.Resources.SP92XDetailText;

		/// <summary>
		/// Constructor
		/// </summary>
		public SP92X(MainWindow window)
			: base(window)
		{
		}
		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/SP920s.png", UriKind.Relative);
		}
	}
}
