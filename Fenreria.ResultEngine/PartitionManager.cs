/*
 * Keeps the list of partitions, the whole frame first, and tells IPartitionsChange listeners of
 * each change. The list is read and changed under a lock on itself, while the Added and Removed
 * events and the callbacks run after the lock is left, events before callbacks. Lookups try ids
 * before names. The active partition is held by name, follows a rename, and falls back to the
 * whole frame when it is removed. The whole frame can be neither removed nor renamed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The partitions results are computed for; there is always the whole frame, "Full Frame"
    /// (also named MasterFrameName.Total), which is active at first. Further partitions get the
    /// ids Partition1, Partition2, … that stay when they are renamed.
    /// </summary>
    public class PartitionManager : MarshalByRefObject, IPartitionManager
    {
        public const string FullFrame = "Full Frame";

        private readonly ServerChangeCollection<IPartitionsChange> _callbacks = new ServerChangeCollection<IPartitionsChange>(nameof(PartitionManager));
        /// <summary>
        /// The whole frame uses FullFrame as both id and name and covers the frame; RemovePartition
        /// refuses it, so it stays in the list.
        /// </summary>
        private readonly List<IPartition> _partitions = new List<IPartition> { new Partition(FullFrame, FullFrame, 1, 1, 0, 0) };
        /// <summary>
        /// Ids are not given back: after Partition1 and Partition2, removing Partition2 still makes
        /// the next one Partition3.
        /// </summary>
        private int _lastId;
        private string _active = FullFrame;

        /// <summary>
        /// Told of a partition created, before the listeners are.
        /// </summary>
        public event Action<IPartition> Added;

        /// <summary>
        /// Told of a partition removed, before the listeners are.
        /// </summary>
        public event Action<IPartition> Removed;

        public IList<IPartition> Partitions
        {
            // A copy, so callers can enumerate it while partitions are added or removed.
            get { lock (_partitions) return _partitions.ToList(); }
        }

        /// <summary>
        /// The partition by id or name; null when there is none.
        /// </summary>
        public IPartition GetPartition(string partition)
        {
            // The text of MasterFrameName.Total means the whole frame. An id match is preferred to
            // a name match, so if a partition is renamed to another's id, that string finds the
            // other one.
            if (partition == MasterFrameName.Total.ToString())
                partition = FullFrame;
            lock (_partitions)
                return _partitions.FirstOrDefault(p => p.Id == partition) ?? _partitions.FirstOrDefault(p => p.Name == partition);
        }

        public IPartition GetOrCreatePartition(string name)
        {
            // A name already in use returns that partition unchanged; a new one covers the whole
            // frame.
            return GetOrCreate(name, () => new Partition(NextId(), name, 1, 1, 0, 0));
        }

        public IPartition GetOrCreatePartition(string name, int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY)
        {
            return GetOrCreate(name, () =>
            {
                // Pixel sizes become fractions: 200 by 100 at offset 400, 300 in an 800 by 600
                // frame gives 0.25, 1/6, 0.5 and 0.5. For an existing name these sizes are
                // ignored.
                var partition = new Partition(NextId(), name, width / frameWidth, height / frameHeight, offsetX / frameWidth, offsetY / frameHeight);
                partition.SetFrameFormat(frameWidth, frameHeight);
                return partition;
            });
        }

        private IPartition GetOrCreate(string name, Func<Partition> create)
        {
            // A blank name is refused before the lock is taken.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A partition needs a name", nameof(name));

            Partition created;
            lock (_partitions)
            {
                var existing = _partitions.FirstOrDefault(p => p.Name == name);
                if (existing != null)
                    return existing;

                // The factory runs inside the lock, so NextId's counter only advances under it.
                created = create();
                _partitions.Add(created);
            }

            // Listeners run with the list unlocked, so they can read the manager while handling
            // the change.
            Added?.Invoke(created);
            _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
            return created;
        }

        private string NextId()
        {
            return "Partition" + ++_lastId;
        }

        public void RemovePartition(IPartition partition)
        {
            bool wasActive;
            lock (_partitions)
            {
                // Null, the whole frame and a partition not in the list are ignored without
                // notice; Remove needs an equal object from the list.
                if (partition == null || partition.Id == FullFrame || !_partitions.Remove(partition))
                    return;

                // The active partition is matched by name inside the lock, and its change is told
                // after the count change.
                wasActive = _active == partition.Name;
                if (wasActive)
                    _active = FullFrame;
            }

            Removed?.Invoke(partition);
            _callbacks.CallAll(cb => cb.NumPartitionsChanged(this));
            if (wasActive)
                _callbacks.CallAll(cb => cb.ActivePartitionChanged(this));
        }

        /// <summary>
        /// The whole frame keeps its name, and a name that is taken is refused.
        /// </summary>
        public void RenamePartition(IPartition partition, string name)
        {
            lock (_partitions)
            {
                // Only a Partition object of this list can be renamed, since the name is set
                // through Partition's internal setter.
                if (!(partition is Partition own) || own.Id == FullFrame || !_partitions.Contains(own) || string.IsNullOrWhiteSpace(name))
                    throw new ArgumentException("The partition cannot be renamed", nameof(partition));
                if (own.Name == name)
                    return;
                // Checked under the same lock as the assignment, so two renames cannot both take
                // one name.
                if (_partitions.Any(p => p.Name == name))
                    throw new ArgumentException($"A partition \"{name}\" is there already", nameof(name));

                // The active name moves with the rename so the same partition stays active.
                if (_active == own.Name)
                    _active = name;
                own.Name = name;
            }

            _callbacks.CallAll(cb => cb.PartitionNameChanged(this));
        }

        /// <summary>
        /// A name that names no partition is refused.
        /// </summary>
        public string ActivePartition
        {
            get => _active;
            set
            {
                // Accepts an id, a name or the text of MasterFrameName.Total, but stores the name;
                // choosing the active one again tells nobody.
                var partition = GetPartition(value) ?? throw new ArgumentException($"There is no partition \"{value}\"", nameof(value));
                if (_active == partition.Name)
                    return;

                _active = partition.Name;
                _callbacks.CallAll(cb => cb.ActivePartitionChanged(this));
            }
        }

        public IList<string> GetPartitionNames()
        {
            lock (_partitions)
                return _partitions.Select(p => p.Name).ToList();
        }

        public string NameToID(string name)
        {
            return GetPartition(name)?.Id;
        }

        public string IDOf(IPartition partition)
        {
            return partition?.Id;
        }

        public string NameOf(IPartition partition)
        {
            return partition?.Name;
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IPartitionsChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IPartitionsChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback is IPartitionsChange change)
            {
                change.NumPartitionsChanged(this);
                change.PartitionNameChanged(this);
                change.ActivePartitionChanged(this);
            }
        }
    }
}
