/*
 * BeamWatch product installed through the Pleora package, whose version and installer it inherits.
 * On 32-bit Windows its x64-only bitness disables the action buttons and adds an unsupported note.
 */
using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
    public class BeamWatch : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "BeamWatch";
        private readonly string BASETEXT = Resources.BeamWatchDetailText;

        public BeamWatch(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        public override PlatformBitness SupportedPlatformBitness => BITNESS;

        /// <summary>
        /// Pack URI into the DriverManager assembly's resources, loaded each time the Image
        /// property is read.
        /// </summary>
        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/BeamWatch.png",
                UriKind.Relative);
        }
    }
}
