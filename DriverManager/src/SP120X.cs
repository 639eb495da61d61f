/*
 * Describes the SP1201 and SP1203 series as a direct Pleora subclass, so EnumerateInstalledDrivers
 * gives it state from the Pleora product check.
 */
using System;

namespace DriverManager
{
    public class SP120X : Pleora
    {
        #region Constant Declarations

        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;
        private const string DISPLAYNAME = "SP1201, SP1203";
        /// <summary>
        /// Reuses the Goldeye detail text resource rather than one of its own.
        /// </summary>
        private readonly string BASETEXT = DriverManager.Properties.Resources.GoldeyeDetailText;
        #endregion

        #region Properties

        public override string DisplayName { get { return DISPLAYNAME; } }
        public override string BaseText => BASETEXT;
        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }

        #endregion

        public SP120X(MainWindow window)
            : base(window)
        {
        }

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/SP1200.png", UriKind.Relative);
        }
    }
}
