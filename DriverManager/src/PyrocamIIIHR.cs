/*
 * Describes the Pyrocam IIIHR series as a direct Pleora subclass. Because of that,
 * EnumerateInstalledDrivers gives it the state of any product that passes the Pleora name check,
 * just as it does for PyrocamIV and SP120X.
 */
using System;

namespace DriverManager
{
    public class PyrocamIIIHR : Pleora
    {
        #region Constant Declarations

        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;
        private const string DISPLAYNAME = "Pyrocam IIIHR";
        /// <summary>
        /// Shares its detail text resource with PyrocamIV.
        /// </summary>
        private readonly string BASETEXT = DriverManager.Properties.Resources.PyrocamIIIHRIVDetailText;
        #endregion

        #region Properties

        public override string DisplayName { get { return DISPLAYNAME; } }
        public override string BaseText => BASETEXT;

        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }

        #endregion

        public PyrocamIIIHR(MainWindow window)
            : base(window)
        {
        }

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/PyrocamIIIHR.png", UriKind.Relative);
        }
    }
}
