using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
    /// <summary>
    /// Because this series is x64 only, ConfigureActionButtons disables its buttons on 32-bit
    /// Windows. It inherits the Welvaria, and its bundled version depends on whether Windows
    /// is 64-bit.
    /// </summary>
    public class BeamWatchAM : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "BeamWatch AM";
        private readonly string BASETEXT = Resources.BeamWatchAMDetailText;

        public BeamWatchAM(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        public override PlatformBitness SupportedPlatformBitness => BITNESS;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/BeamWatchAM.png",
                UriKind.Relative);
        }
    }
}
