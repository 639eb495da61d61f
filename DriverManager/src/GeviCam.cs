/*
 * Gevicam product installed through the Pleora package, whose version and installer it inherits.
 * Its x86x64 bitness never disables its buttons on either Windows bitness.
 */
using System;
using System.Windows;
using DriverManager.Properties;

namespace DriverManager
{
    public class Gevicam : Pleora
    {
        private const PlatformBitness BITNESS = PlatformBitness.x86x64;
        private const string DISPLAYNAME = "Gevicam";
        private readonly string BASETEXT = Resources.GevicamDetailText;

        public Gevicam(MainWindow window) : base(window)
        {
        }

        public override string DisplayName => DISPLAYNAME;
        public override string BaseText => BASETEXT;
        public override PlatformBitness SupportedPlatformBitness => BITNESS;

        /// <summary>
        /// Image shown in the main window while this item is selected.
        /// </summary>
        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/Gevicam.png",
                UriKind.Relative);
        }
    }
}
