// Stands in for the data server's power meters, which a camera's trunk hands out as
// POWERMETER_TRUNK: the power meter drivers installed beside the server (*.PowerMeter.*.dll with a
// public IPowerMeterCoreLogicTrunk), each under its file name, the name a meter's IPMInfo.FileName
// gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataServer
{
    /// <summary>
    /// The installed power meter drivers. A key that names no driver (select-connect, enumerator,
    /// config) is answered by the first driver that knows it. Keys may use any spelling of a
    /// PowerMeterInterfaces member, here and on each driver's trunk it hands out.
    /// </summary>
    public class PowerMeterTrunk : CoreLogicTrunk
    {
        private readonly List<ICoreLogicTrunk> _drivers = new List<ICoreLogicTrunk>();

        public PowerMeterTrunk(string directory)
        {
            foreach (var file in Directory.GetFiles(directory, "*.PowerMeter.*.dll"))
            {
                foreach (var type in Assembly.LoadFrom(file).GetExportedTypes()
                             .Where(t => typeof(IPowerMeterCoreLogicTrunk).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    var driver = new DriverTrunk((ICoreLogicTrunk)Activator.CreateInstance(type));
                    _drivers.Add(driver);
                    AddInterfaceX(Path.GetFileName(file), driver);
                }
            }
        }

        public override object GetInterfaceX(string interfaceX)
        {
            interfaceX = InterfaceKeys.Canonical<PowerMeterInterfaces>(interfaceX);
            return base.GetInterfaceX(interfaceX) ?? _drivers.Select(d => d.GetInterfaceX(interfaceX)).FirstOrDefault(o => o != null);
        }

        /// <summary>
        /// A driver's trunk, its keys in the one spelling the driver stores them under.
        /// </summary>
        private class DriverTrunk : ICoreLogicTrunk
        {
            private readonly ICoreLogicTrunk _driver;

            public DriverTrunk(ICoreLogicTrunk driver)
            {
                _driver = driver;
            }

            public object GetInterfaceX(string interfaceX) => _driver.GetInterfaceX(InterfaceKeys.Canonical<PowerMeterInterfaces>(interfaceX));

            public void AddInterfaceX(string interfaceX, object o) => _driver.AddInterfaceX(InterfaceKeys.Canonical<PowerMeterInterfaces>(interfaceX), o);

            public bool AddCallback(IServerChange callback) => _driver.AddCallback(callback);

            public bool RemoveCallback(IServerChange callback) => _driver.RemoveCallback(callback);

            public void EventRefresh(IServerChange callback) => _driver.EventRefresh(callback);
        }
    }
}
