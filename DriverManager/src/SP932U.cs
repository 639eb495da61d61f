using System;

namespace DriverManager
{
    /// <summary>
    /// Only direct QuabevelCameraSeries subclasses receive the state of an installed Quabevel
    /// driver product, so keep this inheritance flat. This series reports x64 only.
    /// </summary>
    public class SP932U : QuabevelCameraSeries
	{
		#region Constant Declarations
		/// <summary>SP932U is supported only in 64bit implementations</summary>
		private const PlatformBitness BITNESS = PlatformBitness.x64;
		/// <summary>Display name for this Camera Series</summary>
		private const string DISPLAYNAME = "SP932U";
		#endregion

		#region Properties

		/// <summary>Display name to be used in the drivers list</summary>
		public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x64;
		#endregion

		/// <summary>
		/// Initialised before the base constructor runs.
		/// </summary>
		private readonly string BASETEXT = DriverManager.Properties.Resources.SP932UDetailText;

		/// <summary>
		/// Constructor
		/// </summary>
		public SP932U(MainWindow window)
			: base(window)
		{
		}

		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/SP932U.png", UriKind.Relative);
		}
	}
}
