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
    /// config) is answered by the first driver that knows it.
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
                    var driver = (ICoreLogicTrunk)Activator.CreateInstance(type);
                    _drivers.Add(driver);
                    AddInterfaceX(Path.GetFileName(file), driver);
                }
            }
        }

        public override object GetInterfaceX(string interfaceX)
        {
            return base.GetInterfaceX(interfaceX) ?? _drivers.Select(d => d.GetInterfaceX(interfaceX)).FirstOrDefault(o => o != null);
        }
    }
}
