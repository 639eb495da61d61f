/*
 * Reads the driver manager's install folder from the "Root" value under HKEY_LOCAL_MACHINE. It
 * tries the native key first and then the Wow6432Node key.
 */
using Microsoft.Win32;

namespace Fenreria.DriverManager
{
    internal static class RegistryHelper
    {
        private const string DRIVER_MANAGER_REGISTRY_NODE86 = @"Software\Wow6432Node\Fenreria\DriverManager";
        private const string DRIVER_MANAGER_REGISTRY_NODE = @"Software\Fenreria\DriverManager";
        private const string ROOT_REGISTRY_VALUE_NAME = "Root";

        public static string FindDriverManagerRoot()
        {
            using (var root = Registry.LocalMachine.OpenSubKey(DRIVER_MANAGER_REGISTRY_NODE)
                              ?? Registry.LocalMachine.OpenSubKey(DRIVER_MANAGER_REGISTRY_NODE86))
            {
                // Returns null when neither key opens or the value is not a string.
                return root?.GetValue(ROOT_REGISTRY_VALUE_NAME) as string;
            }
        }
    }
}
