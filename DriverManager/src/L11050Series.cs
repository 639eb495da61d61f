/*
 * L11050 Series product installed through the Quabevel package, so its bundled version follows the
 * Windows bitness. It is usable on both bitnesses.
 */
using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
    public class L11050Series : QuabevelCameraSeries
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        private const string DISPLAYNAME = "L11050 Series";
        private readonly string BASETEXT = Resources.L11050SeriesDetailText;

        public L11050Series(MainWindow window) : base(window)
        {
        }
        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        public override PlatformBitness SupportedPlatformBitness => BITNESS;

        /// <summary>
        /// The image resource is L11059.png, so a rename must keep this path in step with the
        /// resource.
        /// </summary>
        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/L11059.png",
            UriKind.Relative);
        }
    }
}
