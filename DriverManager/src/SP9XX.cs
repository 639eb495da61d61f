using System;

namespace DriverManager
{
	/// <summary>
	/// Covers two models under one entry. As a direct PointGrey subclass it shares the FlyCap2
	/// detection with SP300 and SP92X.
	/// </summary>
	public class SP9XX : PointGrey
	{
		#region Constant Declarations
		/// <summary>SP9XX is supported in 32bit and 64bit implementations</summary>
		private const PlatformBitness BITNESS = PlatformBitness.x86x64;
		/// <summary>Display name for this Camera Series</summary>
		private const string DISPLAYNAME = "SP928, SP907";
		#endregion

		#region Properties

		/// <summary>Display name to be used in the drivers list</summary>
		public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => PlatformBitness.x86x64;
		#endregion

		/// <summary>
		/// Field initializers precede the base constructor, so this is set before any base code
		/// runs.
		/// </summary>
		private readonly string BASETEXT = DriverManager.Properties.Resources.SP9XXDetailText;
    
		/// <summary>
		/// Constructor
		/// </summary>
		public SP9XX(MainWindow window)
			: base(window)
		{
		}
		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/SP900Series.png", UriKind.Relative);
		}
	}
}
