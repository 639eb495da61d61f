/*
 * Keeps the setting values of one broadcast key for a tree of nodes that share one Store, keyed by
 * each node's path string and the setting key. A load broadcast swaps in the new state, drops the
 * pending values and reapplies every registered entry; a store broadcast lets getter entries write
 * their current values, then copies all pending values into the outgoing state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Settings that travel with a state broadcast under a key (the setup, the data, the data
    /// source). When a state is stored under the key, the values are written into it (those of
    /// the root node as entries, those of a child node in a dictionary under the node's path);
    /// when a state is loaded under the key, each subscriber gets its value from it again, or
    /// its default.
    /// </summary>
    public sealed class BroadcastState : SubscribableState
    {
        /// <summary>
        /// Shared by the root and all its children, so a child's values reach the same state
        /// broadcasts.
        /// </summary>
        private readonly Store _store;

        public BroadcastState(IStateBroadcaster stateBroadcaster, string key)
            : this(new Store(stateBroadcaster, key), SettingPath.Create())
        {
        }

        private BroadcastState(Store store, SettingPath path)
            : base(path)
        {
            _store = store;
        }

        protected override SubscribableState CreateChild(SettingPath path) => new BroadcastState(_store, path);

        /// <summary>
        /// A value missing from both the pending values and the loaded state, or one that does not
        /// convert to T, reads as absent, so the entry uses its default.
        /// </summary>
        protected override bool TryRead<T>(SettingPath path, string key, out T value)
        {
            return TryConvert(_store.Read(path.ToString(), key), out value);
        }

        protected override void Write<T>(SettingPath path, string key, T value) => _store.Write(path.ToString(), key, value);

        /// <summary>
        /// Writing the applied value means a subscriber that never pushes again is still kept in
        /// the next stored state, defaults included.
        /// </summary>
        protected override void OnApplied<T>(SettingPath path, string key, T value) => Write(path, key, value);

        /// <summary>
        /// The store holds the entry until the result is disposed, so loads reapply it and stores
        /// refresh it.
        /// </summary>
        protected override IDisposable Register(StateEntry entry) => _store.Add(entry);

        /// <summary>
        /// The values of all the nodes under one key, and the state last loaded.
        /// </summary>
        private sealed class Store
        {
            private readonly object _lock = new object();
            private readonly Dictionary<string, Dictionary<string, object>> _values = new Dictionary<string, Dictionary<string, object>>();
            private readonly List<StateEntry> _entries = new List<StateEntry>();
            private IPersistentStateDictionary _loaded;

            public Store(IStateBroadcaster stateBroadcaster, string key)
            {
                if (stateBroadcaster == null)
                {
                    throw new ArgumentNullException(nameof(stateBroadcaster));
                }

                // The store lives as long as the broadcaster; nothing ends these subscriptions.
                stateBroadcaster.LoadStateForKey(key).Subscribe(n => Load(n.State));
                stateBroadcaster.StoreStateForKey(key).Subscribe(n => StoreInto(n.State));
            }

            public object Read(string path, string key)
            {
                lock (_lock)
                {
                    if (_values.TryGetValue(path, out var values) && values.TryGetValue(key, out var value))
                    {
                        return value;
                    }

                    // An empty path string is the root, whose values sit directly in the loaded
                    // state; a child's values are in a nested dictionary under its whole path
                    // string, and null comes back before the first load or when that entry is
                    // missing.
                    var node = path.Length == 0 ? _loaded : _loaded?[path] as IPersistentStateDictionary;
                    return node?[key];
                }
            }

            public void Write(string path, string key, object value)
            {
                lock (_lock)
                {
                    if (!_values.TryGetValue(path, out var values))
                    {
                        values = new Dictionary<string, object>();
                        _values.Add(path, values);
                    }

                    values[key] = value;
                }
            }

            public IDisposable Add(StateEntry entry)
            {
                lock (_lock)
                {
                    _entries.Add(entry);
                }

                return Disposable.Create(() =>
                {
                    lock (_lock)
                    {
                        _entries.Remove(entry);
                    }
                });
            }

            private void Load(IPersistentStateDictionary state)
            {
                StateEntry[] entries;
                lock (_lock)
                {
                    _loaded = state;
                    // Clearing the pending values makes the reapplied entries read from the new
                    // state; each reapply then writes its value back through OnApplied.
                    _values.Clear();
                    entries = _entries.ToArray();
                }

                // Entries are applied from a copy taken under the lock, so subscribers that add or
                // remove entries meanwhile do not change the list being walked.
                foreach (var entry in entries)
                {
                    entry.Apply();
                }
            }

            private void StoreInto(IPersistentStateDictionary state)
            {
                StateEntry[] entries;
                lock (_lock)
                {
                    entries = _entries.ToArray();
                }

                // Getter entries write their current values first so the copy below includes them;
                // entries fed by a source have written theirs already.
                foreach (var entry in entries)
                {
                    entry.Refresh();
                }

                lock (_lock)
                {
                    foreach (var node in _values)
                    {
                        var target = state;
                        // For example, path "A/B" and key "x" end up as state["A/B"]["x"]; a value
                        // under that path key that is not a dictionary is replaced by a new one.
                        if (node.Key.Length > 0)
                        {
                            if (!(state[node.Key] is IPersistentStateDictionary child))
                            {
                                child = new PersistentStateDictionary();
                                state[node.Key] = child;
                            }

                            target = child;
                        }

                        foreach (var value in node.Value)
                        {
                            target[value.Key] = value.Value;
                        }
                    }
                }
            }
        }
    }
}
