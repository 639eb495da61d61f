using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.TreePattern
{
    /// <summary>
    /// A string-keyed store of a tree node's interfaces. Derived trunks build an interface on its
    /// first request in GetInterfaceX and keep it in the dictionary; a sub-trunk is an entry like
    /// any other and is asked for its own interfaces by key.
    /// </summary>
    public class CoreLogicTrunk : ICoreLogicTrunk
    {
        protected Dictionary<string, object> _interfaceDict = new Dictionary<string, object>();

        /// <summary>
        /// The interface stored under the key, or null when there is none.
        /// </summary>
        public virtual object GetInterfaceX(string interfaceX)
        {
            return interfaceX != null && _interfaceDict.TryGetValue(interfaceX, out var o) ? o : null;
        }

        /// <summary>
        /// Stores the interface under the key, replacing any earlier one.
        /// </summary>
        public virtual void AddInterfaceX(string interfaceX, object o)
        {
            _interfaceDict[interfaceX] = o;
        }

        /// <summary>
        /// A trunk has no changes of its own, so it takes no callbacks; trunks that report
        /// changes override these.
        /// </summary>
        public virtual bool AddCallback(IServerChange callback)
        {
            return false;
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            return false;
        }

        public virtual void EventRefresh(IServerChange callback)
        {
        }
    }
}
