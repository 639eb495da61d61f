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
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataServer
{
    /// <summary>
    /// The installed power meter drivers. The enumerator lists the meters of every driver; a key
    /// that names no driver (select-connect, config) is answered by the first driver that knows
    /// it. Keys may use any spelling of a PowerMeterInterfaces member, here and on each driver's
    /// trunk it hands out.
    /// </summary>
    public class PowerMeterTrunk : CoreLogicTrunk
    {
        private readonly List<ICoreLogicTrunk> _drivers = new List<ICoreLogicTrunk>();
        private readonly Enumerator _enumerator;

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

            _enumerator = new Enumerator(_drivers);
            AddInterfaceX(PowerMeterInterfaces.POWERMETERENUMERATOR.ToString(), _enumerator);
        }

        public override object GetInterfaceX(string interfaceX)
        {
            interfaceX = InterfaceKeys.Canonical<PowerMeterInterfaces>(interfaceX);
            return base.GetInterfaceX(interfaceX) ?? _drivers.Select(d => d.GetInterfaceX(interfaceX)).FirstOrDefault(o => o != null);
        }

        /// <summary>
        /// Lists the meters every driver finds, and tells its listeners each list.
        /// </summary>
        private class Enumerator : SingletonRefObject, IPowerMeterEnumerator2
        {
            private readonly ServerChangeCollection<IPowerMeterEnumeratorChange> _callbacks = new ServerChangeCollection<IPowerMeterEnumeratorChange>();
            private readonly List<ICoreLogicTrunk> _drivers;
            private IList<IPMInfo> _last;

            public Enumerator(List<ICoreLogicTrunk> drivers)
            {
                _drivers = drivers;
            }

            public IList<IPMInfo> EnumeratePowerMeters()
            {
                var meters = _drivers.Select(d => d.GetInterfaceX(PowerMeterInterfaces.POWERMETERENUMERATOR.ToString()) as IPowerMeterEnumerator)
                    .Where(e => e != null).SelectMany(e => e.EnumeratePowerMeters()).ToList();
                _last = meters;
                _callbacks.CallAll(cb => cb.PowerMetersEnumerated(meters));
                return meters;
            }

            public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as IPowerMeterEnumeratorChange);

            public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as IPowerMeterEnumeratorChange);

            public void EventRefresh(IServerChange callback) => (callback as IPowerMeterEnumeratorChange)?.PowerMetersEnumerated(_last);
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
