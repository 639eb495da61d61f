using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The partitions results are computed for. There is always the whole frame, "Full Frame";
    /// further partitions are created, renamed and removed by name. Changes call
    /// <see cref="IPartitionsChange"/>.
    /// </summary>
    public interface IPartitionManager : ISupportServerChange
    {
        /// <summary>
        /// The partition of the name; a new one over the whole frame when there is none.
        /// </summary>
        IPartition GetOrCreatePartition(string name);

        /// <summary>
        /// The partition of the name; a new one when there is none, width, height and offsets in
        /// pixels of a frame of frameWidth by frameHeight.
        /// </summary>
        IPartition GetOrCreatePartition(string name, int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY);

        /// <summary>
        /// The partition by name or id, null when there is none.
        /// </summary>
        IPartition GetPartition(string nameOrId);

        /// <summary>
        /// The whole frame stays.
        /// </summary>
        void RemovePartition(IPartition partition);

        void RenamePartition(IPartition partition, string name);

        /// <summary>
        /// The name of the partition the displays show.
        /// </summary>
        string ActivePartition { get; set; }

        IList<string> GetPartitionNames();

        string NameToID(string name);

        string IDOf(IPartition partition);

        string NameOf(IPartition partition);
    }

    /// <summary>
    /// Told when the partition manager (the sender) adds or removes a partition, renames one or
    /// activates another.
    /// </summary>
    public interface IPartitionsChange : IServerChange
    {
        void NumPartitionsChanged(object sender);

        void PartitionNameChanged(object sender);

        void ActivePartitionChanged(object sender);
    }

    /// <summary>
    /// Names of the master frame: Total is the whole frame.
    /// </summary>
    public enum MasterFrameName
    {
        Total,
    }
}
