using System;
using System.IO;
using Microsoft.Win32;

namespace BeamPeekHardware.Tests
{
    /// <summary>
    /// Gives USB-to-COM discovery the registry it reads. Mono keeps HKLM in files under
    /// $MONO_REGISTRY_PATH/LocalMachine (by default /etc/mono/registry), so the tests point it at a
    /// temporary folder before the first registry use and create SYSTEM\CurrentControlSet\Enum
    /// there, with one instrument on COM7.
    /// </summary>
    internal static class TestRegistry
    {
        public const string BusyPortName = "COM7";

        private static readonly object _prepared = Prepare();

        public static void EnsurePrepared()
        {
            GC.KeepAlive(_prepared);
        }

        private static object Prepare()
        {
            var store = Path.Combine(Path.GetTempPath(), "bp-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
            EventHandler cleanUp = (s, e) => { if (Directory.Exists(store)) Directory.Delete(store, true); };
            AppDomain.CurrentDomain.DomainUnload += cleanUp;
            AppDomain.CurrentDomain.ProcessExit += cleanUp;
            using (var device = Registry.LocalMachine.CreateSubKey(
                       @"SYSTEM\CurrentControlSet\Enum\USB\VID_0BD3&PID_BEA0\6&1A2B3C4D&0&2\Device Parameters"))
                device.SetValue("PortName", BusyPortName);
            return store;
        }
    }
}
