/*
 * Describes the Pyrocam IV series, a direct Pleora subclass that receives installed-product state
 * in EnumerateInstalledDrivers along with PyrocamIIIHR and SP120X.
 */
using System;

namespace DriverManager
{
    public class PyrocamIV : Pleora
    {
        #region Constant Declarations

        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;
        private const string DISPLAYNAME = "Pyrocam IV";
        /// <summary>
        /// Uses the same detail text as PyrocamIIIHR. OpenPDF gives this type the same notes
        /// resource as Gevicam and Goldeye.
        /// </summary>
        private readonly string BASETEXT = DriverManager.Properties.Resources.PyrocamIIIHRIVDetailText;
        #endregion

        #region Properties

        public override string DisplayName { get { return DISPLAYNAME; } }
        public override string BaseText => BASETEXT;
        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }

        #endregion

        public PyrocamIV(MainWindow window)
            : base(window)
        {
        }

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/PyrocamIV.png", UriKind.Relative);
        }
    }
}
