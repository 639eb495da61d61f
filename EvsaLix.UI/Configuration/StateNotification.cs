using System;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// A state being loaded or stored under a key.
    /// </summary>
    public sealed class StateNotification
    {
        public StateNotification(string key, IPersistentStateDictionary state)
        {
            Key = key;
            State = state ?? throw new ArgumentNullException(nameof(state));
        }

        public string Key { get; }

        public IPersistentStateDictionary State { get; }
    }
}
