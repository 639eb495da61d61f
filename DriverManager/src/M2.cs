/*
 * M2-200s product built on PointGrey, so it inherits that installer, bundled version and console
 * service restart. It changes only the label, detail text, bitness and image.
 */
using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
    public class M2 : PointGrey
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        private const string DISPLAYNAME = "M2-200s";
        private readonly string BASETEXT = Resources.M2DetailText;

        public M2(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        public override PlatformBitness SupportedPlatformBitness => BITNESS;

        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/M2.png",
                UriKind.Relative);
        }
    }
}
