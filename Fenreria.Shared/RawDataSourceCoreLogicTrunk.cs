using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// A camera's trunk. Keys may use any spelling of a <see cref="RawDataSourceInterfaces"/>
    /// member; any spelling of PowerMeterInterfaces.POWERMETER (such as POWERMETER_TRUNK) is the
    /// power meters' trunk the data server adds. The trunk's changes are those of the services it
    /// holds: a callback goes to each of them that takes it. Its state is that of each service
    /// that has one, under the service's first key.
    /// </summary>
    public class RawDataSourceCoreLogicTrunk : CoreLogicTrunk, IPersistent
    {
        private object _powerMeters;

        public override object GetInterfaceX(string interfaceX)
        {
            if (InterfaceKeys.Names(interfaceX, PowerMeterInterfaces.POWERMETER))
                return _powerMeters;

            lock (_interfaceDict)
                return base.GetInterfaceX(InterfaceKeys.Canonical<RawDataSourceInterfaces>(interfaceX));
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            if (InterfaceKeys.Names(interfaceX, PowerMeterInterfaces.POWERMETER))
            {
                _powerMeters = o;
                return;
            }

            lock (_interfaceDict)
                base.AddInterfaceX(InterfaceKeys.Canonical<RawDataSourceInterfaces>(interfaceX), o);
        }

        public override bool AddCallback(IServerChange callback)
        {
            bool added = false;
            foreach (var server in Servers)
                added |= server.AddCallback(callback);
            return added;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            bool removed = false;
            foreach (var server in Servers)
                removed |= server.RemoveCallback(callback);
            return removed;
        }

        public override void EventRefresh(IServerChange callback)
        {
            foreach (var server in Servers)
                server.EventRefresh(callback);
        }

        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            foreach (var service in Persistent)
                state[service.Key] = service.Value.GetState();
            return state;
        }

        public void SetState(IPersistentStateDictionary state)
        {
            if (state == null)
                return;

            foreach (var service in Persistent)
            {
                if (state.TryGetValue(service.Key, out IPersistentStateDictionary serviceState))
                    service.Value.SetState(serviceState);
            }
        }

        private List<KeyValuePair<string, IPersistent>> Persistent
        {
            get
            {
                lock (_interfaceDict)
                {
                    return _interfaceDict.Where(e => e.Value is IPersistent).GroupBy(e => e.Value)
                        .Select(g => new KeyValuePair<string, IPersistent>(g.First().Key, (IPersistent)g.Key)).ToList();
                }
            }
        }

        private List<ISupportServerChange> Servers
        {
            get
            {
                lock (_interfaceDict)
                    return _interfaceDict.Values.OfType<ISupportServerChange>().Distinct().ToList();
            }
        }
    }
}
