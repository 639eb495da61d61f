/*
 * One tree item labelled with both LT665 and LW230, installed through the Quabevel package with
 * its bitness-dependent bundled version. It is usable on 32-bit and 64-bit Windows.
 */
using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
    public class LT665LW230 : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        private const string DISPLAYNAME = "LT665, LW230";
        private readonly string BASETEXT = Resources.LT665LW230DetailText;

        public LT665LW230(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        public override PlatformBitness SupportedPlatformBitness => BITNESS;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/LT665.png",
                UriKind.Relative);
        }
    }
}
