/*
 * Describes the Pyrocam III series. Its driver is installed from a bundled setup program, and
 * EnumerateInstalledDrivers finds it by exact type.
 */
using System;

namespace DriverManager
{
    public class PyrocamIII : CameraSeries
    {
        #region Constant Declarations

        private const string PYROCAM_III_SETUP_EXE = "PyrocamIIISetup.exe";

        /// <summary>
        /// Passed to the base constructor as this series' version.
        /// </summary>
        private static readonly Version VERSION = new Version("1.0.5.0");

        private const string RELATIVE_PATH = "PyrocamIII";
        private const CameraSeries.PlatformBitness BITNESS = CameraSeries.PlatformBitness.x86x64;
        private const string DISPLAYNAME = "Pyrocam III";
        #endregion

        #region Properties

        public override string DisplayName { get { return DISPLAYNAME; } }
        public override string BaseText => BASETEXT;
        public override CameraSeries.PlatformBitness SupportedPlatformBitness { get { return CameraSeries.PlatformBitness.x86x64; } }
        /// <summary>
        /// Together with InstallationEntry, this resolves to
        /// Installers\PyrocamIII\PyrocamIIISetup.exe beside the executing assembly.
        /// ExecuteDriverInstallation runs that file with the log folder as its argument.
        /// </summary>
        public override string RelativePath => RELATIVE_PATH;
        public override string InstallationEntry => PYROCAM_III_SETUP_EXE;

        #endregion

        private readonly string BASETEXT = DriverManager.Properties.Resources.PyrocamIIIDetailText;

        public PyrocamIII(MainWindow window) : base(window, VERSION)
        {
        }

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/PyrocamIII.png", UriKind.Relative);
        }
    }
}
