/*
 * Keeps a cache of partition proxies, indexed both by id and by name, that mirrors the partitions
 * held by an IPartitionManager. It also turns notifications from the partition-manager support
 * server into observable streams. A PartitionsChangeRouter registered in the constructor drives
 * three published streams. Partition-count events run a diff against the manager that yields added
 * and removed proxies, name events re-key one cached proxy, and active-partition events update
 * ActivePartition. The public mutators only forward requests to the manager; the caches change
 * when the resulting router events arrive. Every cache access holds _gate, whose reentrancy lets
 * the locked helpers call the public lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;

namespace Fenreria.UI.Client.Controllers
{
    public sealed class PartitionsController : DisposableBase, IPartitionsController
    {
        /// <summary>
        /// Guards both dictionaries and _partitions; lookups made from inside locked helpers
        /// re-enter it on the same thread.
        /// </summary>
        private readonly object _gate = new object();
        private readonly IPartitionManager _partitionManager;
        /// <summary>
        /// Both maps hold the same proxy instances. GetId, GetName and the diffs find a proxy's key
        /// by scanning the values by reference.
        /// </summary>
        private readonly Dictionary<string, IPartitionProxy> _partitionsById = new Dictionary<string, IPartitionProxy>();
        private readonly Dictionary<string, IPartitionProxy> _partitionsByName = new Dictionary<string, IPartitionProxy>();
        /// <summary>
        /// Replaced wholesale by each partition-count diff, in the manager's name order; null until
        /// the first diff runs.
        /// </summary>
        private List<IPartitionProxy> _partitions;

        public PartitionsController(IPartitionManager partitionManager, ITrunkFactory trunkFactory)
        {
            _partitionManager = partitionManager ?? throw new ArgumentNullException(nameof(partitionManager));
            var partitionChangeRouter = new PartitionsChangeRouter();
            // Publish plus Connect runs FindPartitionChanges once per router event, however many
            // subscribers PartitionAdded and PartitionRemoved have, so both streams see the same
            // diff result.
            var partitionChange =
                partitionChangeRouter.ObserveNumPartitionsChange()
                    .Select(_ => FindPartitionChanges())
                    .Where(p => p != null)
                    .Publish();
            AddDisposable(partitionChange.Connect());

            // SelectMany flattens each diff into single proxies: Item2 holds the removed proxies
            // and Item1 the added ones, so an empty list emits nothing.
            PartitionRemoved = partitionChange.SelectMany(changes => changes.Item2);
            PartitionAdded = partitionChange.SelectMany(changes => changes.Item1);

            // FindNameChange returns null when no cached name differs from the manager's; those
            // events are filtered out, and at most one rename is emitted per event.
            var nameChange = partitionChangeRouter.ObservePartitionNameChange()
                .Select(_ => FindNameChange())
                .Where(p => p != null)
                .Publish();
            AddDisposable(nameChange.Connect());
            PartitionNameChange = nameChange;

            // Do assigns ActivePartition before Select reads it, so subscribers checking IsActive
            // already see the new proxy. The manager's active partition is a name, resolved
            // through the cache, which may create a proxy.
            var activePartitionChange = partitionChangeRouter.ObserveActivePartition()
                .Do(_ => ActivePartition = GetPartitionByName(_partitionManager.ActivePartition)).Select(_ => ActivePartition).Publish();
            AddDisposable(activePartitionChange.Connect());
            ActivePartitionChange = activePartitionChange;
            
            // The router is attached and EventRefresh is called with it only after all three
            // streams are connected, so nothing it emits is missed; its removal is registered for
            // disposal.
            var partitionServer = trunkFactory.GetSupportServer(CoreLogicType.PartitionManager);

            partitionServer.AddCallback(partitionChangeRouter);
            partitionServer.EventRefresh(partitionChangeRouter);
            AddDisposable(Disposable.Create(() =>
            {
                partitionServer.RemoveCallback(partitionChangeRouter);
            }));
        }

        public IPartitionProxy ActivePartition { get; private set; }

        public IObservable<IPartitionProxy> ActivePartitionChange { get; }

        public IObservable<IPartitionProxy> PartitionAdded { get; }

        public IObservable<ValueChange<IPartitionProxy, string>> PartitionNameChange { get; }

        public IObservable<IPartitionProxy> PartitionRemoved { get; }

        /// <summary>
        /// Returns a read-only view over the current snapshot. Each diff replaces the list rather
        /// than editing it, so a view obtained earlier keeps showing the old partitions. Before the
        /// first diff, a new empty list is returned.
        /// </summary>
        public IReadOnlyList<IPartitionProxy> Partitions
        {
            get
            {
                if (_partitions == null)
                {
                    return new List<IPartitionProxy>().AsReadOnly();
                }
                return _partitions.AsReadOnly();
            } }

        public IPartitionProxy CreateNewPartition(string name)
        {
            lock (_gate)
            {
                // The proxy is resolved right after the manager call and cached by name. A later
                // partition-count diff then treats that name as already known and does not report
                // it through PartitionAdded. The result is null if the manager has no partition by
                // that name.
                _partitionManager.GetOrCreatePartition(name);
                return GetPartitionByName(name);
            }
        }

        public IPartitionProxy CreateNewPartition(string name, int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY)
        {
            lock (_gate)
            {
                // Same as the name-only overload, with the frame size and geometry passed on to
                // the manager.
                _partitionManager.GetOrCreatePartition(name, frameWidth, frameHeight, width, height, offsetX, offsetY);
                return GetPartitionByName(name);
            }
        }

        public IPartitionProxy GetPartitionByName(string partitionName)
        {
            // Null, empty and whitespace names are all rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(partitionName)) throw new ArgumentNullException(nameof(partitionName));
            lock (_gate)
            {
                if (_partitionsByName.TryGetValue(partitionName, out var partition))
                {
                    return partition;
                }
                // On a cache miss the manager is queried, and a found partition gets a new proxy.
                // Its id comes from any cached proxy wrapping the same partition, otherwise from
                // the manager. Null means the manager has no such partition, and nothing is
                // cached.
                var partitionByName = _partitionManager.GetPartition(partitionName);
                if (partitionByName != null)
                {
                    return AddPartition(partitionByName, GetId(partitionByName), partitionName);
                }
                return null;
            }
        }
        
        public IPartitionProxy GetPartitionById(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentNullException(nameof(id));
            lock (_gate)
            {
                if (_partitionsById.TryGetValue(id, out var partition))
                {
                    return partition;
                }
                // The id goes to the same GetPartition call that GetPartitionByName uses with a
                // name; the new proxy's name comes from GetName.
                var partitionById = _partitionManager.GetPartition(id);
                if (partitionById != null)
                {
                    return AddPartition(partitionById, id, GetName(partitionById));
                }
                return null;
            }
        }

        public void ActivatePartition(IPartitionProxy partition)
        {
            if (partition == null) throw new ArgumentNullException(nameof(partition));
            lock (_gate)
            {
                // Only the manager's active name is set; ActivePartition itself changes when the
                // router reports the switch.
                _partitionManager.ActivePartition = partition.Name;
            }
        }

        public void RemovePartition(IPartitionProxy partition)
        {
            if (partition == null) throw new ArgumentNullException(nameof(partition));
            lock (_gate)
            {
                // The proxy stays in both caches until the next partition-count diff finds its
                // name missing from the manager.
                _partitionManager.RemovePartition(partition.Partition);
            }
        }

        public void RenamePartition(IPartitionProxy partition, string name)
        {
            if (partition == null) throw new ArgumentNullException(nameof(partition));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            lock (_gate)
            {
                // The name cache is re-keyed later, by FindNameChange, when the router reports the
                // rename.
                _partitionManager.RenamePartition(partition.Partition, name);
            }
        }

        private IPartitionProxy AddPartition(IPartition partition, string id, string name)
        {
            // Always creates a fresh proxy, which registers its own router on the partition, and
            // records it under both keys; callers already hold _gate.
            var partitionProxy = new PartitionProxy(partition, this, id, name);
            _partitionsByName.SetOrAddValue(name, partitionProxy);
            _partitionsById.SetOrAddValue(id, partitionProxy);
            return partitionProxy;
        }

        /// <summary>
        /// Walks the manager's names, resolves each one to a proxy through its id, and compares
        /// that name with the key the proxy is cached under. For example, take a proxy P cached as
        /// "A" whose id the manager now maps from "B". "A" is removed, "B" is added, and (P, "A",
        /// "B") is returned, which P's own NameChange subscription turns into Name = "B".
        /// </summary>
        private ValueChange<IPartitionProxy, string> FindNameChange()
        {
            lock (_gate)
            {
                var partitionNames = _partitionManager.GetPartitionNames();
                foreach (var partitionName in partitionNames)
                {
                    var id = _partitionManager.NameToID(partitionName);
                    // May create and cache a proxy, under the name GetName returns, before the
                    // comparison below runs.
                    var partition = GetPartitionById(id);
                    if (partition != null)
                    {
                        // Finds the proxy's current name key by reference; the default pair has a
                        // null Key when no entry exists.
                        var oldPairing = _partitionsByName.FirstOrDefault(pair => pair.Value == partition);
                        if (oldPairing.Key != null && oldPairing.Key != partitionName)
                        {
                            _partitionsByName.Remove(oldPairing.Key);
                            _partitionsByName.Add(partitionName, partition);
                            return new ValueChange<IPartitionProxy, string>(partition, oldPairing.Key, partitionName);
                        }
                        else if (oldPairing.Key == null)
                        {
                            // A proxy with no name entry is cached under the manager's name and
                            // reported with an empty old name. Only the first difference found is
                            // returned.
                            _partitionsByName.Add(partitionName, partition);
                            return new ValueChange<IPartitionProxy, string>(partition, string.Empty, partitionName);                            
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Diffs the cached names against the manager's current names. For example, with cache {A,
        /// B} and manager {B, C}: B's proxy is reused, a new proxy is built for C, A's proxy is
        /// reported as removed, and _partitions becomes [B, C]. Returns (added, removed) and never
        /// null.
        /// </summary>
        private Tuple<List<IPartitionProxy>, List<IPartitionProxy>> FindPartitionChanges()
        {
            lock (_gate)
            {
                var addedPartitions = new List<IPartitionProxy>();
                var currentPartitions = new List<IPartitionProxy>();
                var cachedPartitionNames = _partitionsByName.Keys.ToList();
                var trunkPartitionNames = _partitionManager.GetPartitionNames().ToList();
                foreach (var trunkPartitionName in trunkPartitionNames)
                {                    
                    IPartitionProxy currentPartition = null;
                    // Cached names reuse their existing proxy, so only names new to the cache
                    // produce new proxies and PartitionAdded events.
                    if (cachedPartitionNames.Contains(trunkPartitionName))
                    {
                        currentPartition = _partitionsByName[trunkPartitionName];
                    }
                    else
                    {
                        var partition = _partitionManager.GetPartition(trunkPartitionName);
                        // A name the manager lists but cannot resolve is skipped and appears in
                        // neither the result nor _partitions.
                        if (partition != null)
                        {
                            currentPartition = new PartitionProxy(partition, this, GetId(partition), trunkPartitionName);
                            addedPartitions.Add(currentPartition);
                        }
                    }

                    if (currentPartition != null)
                    {
                        currentPartitions.Add(currentPartition);
                    }
                }
                foreach (var addedPartition in addedPartitions)
                {
                    // New proxies are keyed through GetId and GetName, which fall back to the
                    // manager because no cached proxy wraps these partitions yet.
                    _partitionsById.SetOrAddValue(GetId(addedPartition.Partition), addedPartition);
                    _partitionsByName.SetOrAddValue(GetName(addedPartition.Partition), addedPartition);
                }
                // ToList runs the indexer lookups now, while the removed names are still cached;
                // deferred evaluation after the removals below would fail on the indexer.
                var removedPartitions = cachedPartitionNames.Except(trunkPartitionNames).Select(name => _partitionsByName[name]).ToList();
                foreach (var removedPartition in removedPartitions)
                {
                    // The id key is found by scanning for the same proxy instance; a default
                    // pair's null Key means the proxy has no id entry.
                    var removedPartitionIdPair = _partitionsById.FirstOrDefault(pair => pair.Value == removedPartition); 
                    var removedId = removedPartitionIdPair.Key;
                    if (removedId != null && _partitionsById.ContainsKey(removedId))
                    {
                        _partitionsById.Remove(removedId);
                    }
                    var removedPartitionNamePair = _partitionsByName.FirstOrDefault(pair => pair.Value == removedPartition);
                    var removedName = removedPartitionNamePair.Key;
                    if (removedName != null && _partitionsByName.ContainsKey(removedName))
                    {
                        _partitionsByName.Remove(removedName);
                    }
                }
                // Assigned last, so Partitions switches to the new snapshot in one step.
                _partitions = currentPartitions;
                return Tuple.Create(addedPartitions, removedPartitions);
            }
        }

        private string GetId(IPartition partition)
        {
            // Prefers the key of a cached proxy whose Partition is the same IPartition instance.
            // The manager is asked only when no such proxy exists or its key is empty.
            var pair = _partitionsById.FirstOrDefault(p => p.Value.Partition == partition);
            var id = pair.Key;
            if (string.IsNullOrEmpty(id))
            {
                return _partitionManager.IDOf(partition);
            }
            return id;
        }

        private string GetName(IPartition partition)
        {        
            // Same lookup for the name, falling back to the manager's NameOf.
            var pair = _partitionsByName.FirstOrDefault(p => p.Value.Partition == partition);
            var name = pair.Key;
            if (string.IsNullOrEmpty(name))
            {
                return _partitionManager.NameOf(partition);
            }
            return name;
        }
    }
}
