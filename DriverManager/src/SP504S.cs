using System;

namespace DriverManager
{
	/// <summary>
	/// A direct Vimba subclass. Installs run VimbaSetup.exe with "-i", and removal runs it with
	/// "-u" before the msiexec passes.
	/// </summary>
	public class SP504S : Vimba
	{
		#region Constant Declarations
		/// <summary>SP504S is supported in 32bit and 64bit implementations</summary>
		private readonly PlatformBitness BITNESS = PlatformBitness.x86x64;
		/// <summary>Detail text for this Camera Series</summary>
		private readonly string BASETEXT = DriverManager.Properties.Resources.SP504SDetailText;

		/// <summary>
		/// Instance fields are initialised before the base constructor runs, so BaseText and
		/// DisplayName are ready by then.
		/// </summary>
		private readonly string DISPLAYNAME = "SP504S";
		#endregion

		#region Properties

		/// <summary>Display name to be used in the drivers list</summary>
		public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        /// <summary>Reports supported bitness</summary>
        public override PlatformBitness SupportedPlatformBitness => BITNESS;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public SP504S(MainWindow window)
			: base(window)
		{
		}
		/// <summary>
		/// Uri of the embedded image for this camera series
		/// </summary>
		protected override Uri GetImageUri()
		{
			// thumbnail image (large icon)
			return new Uri("/DriverManager;component/Resources/Images/SP504S.png", UriKind.Relative);
		}
	}
}
