using System;
using EvsaLix.Application;

namespace Fenreria.Shared
{
    /// <summary>
    /// Validates licence keys for a camera's model and serial number. The key algorithm and its
    /// salt are not in this tree (the salt the client passes is a placeholder), so no key can be
    /// validated: every key is refused, no key gives a demo period, and nothing is licensed by a
    /// key here.
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// The demo days the key grants for the camera: none.
        /// </summary>
        public static int GetDemoPeriod(string licenseKey, string modelNumber, string serialNumber)
        {
            return 0;
        }

        /// <summary>
        /// Whether a demo period is still running, with its end: never.
        /// </summary>
        public static bool ValidateDemoDate(int demoPeriod, out DateTime expirationDate)
        {
            expirationDate = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Whether the key licenses the camera for the application: never.
        /// </summary>
        public static bool IsLicensed(string licenseKey, string modelNumber, string serialNumber, string salt, ApplicationTypes application)
        {
            return false;
        }
    }
}
