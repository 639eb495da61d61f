/*
 * Manages the set of partitions: creating, renaming, removing, looking up by name or id, and
 * choosing the active one. Each kind of change has its own stream. Name changes carry the
 * partition together with the value change.
 */
using EvsaLix.Extensions.ValueTypes;
using System;
using System.Collections.Generic;

namespace Fenreria.UI.Client.Controllers
{
    public interface IPartitionsController
    {
        IPartitionProxy ActivePartition { get; }

        IObservable<IPartitionProxy> ActivePartitionChange { get; }

        IObservable<IPartitionProxy> PartitionAdded { get; }

        IObservable<ValueChange<IPartitionProxy, string>> PartitionNameChange { get; }

        IObservable<IPartitionProxy> PartitionRemoved { get; }

        IReadOnlyList<IPartitionProxy> Partitions { get; }

        void ActivatePartition(IPartitionProxy partition);

        IPartitionProxy CreateNewPartition(string name);

        /// <summary>
        /// This overload takes the frame dimensions plus the region size and offsets as doubles.
        /// </summary>
        IPartitionProxy CreateNewPartition(string name, int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY);

        IPartitionProxy GetPartitionByName(string partitionName);

        IPartitionProxy GetPartitionById(string id);

        void RemovePartition(IPartitionProxy partition);

        void RenamePartition(IPartitionProxy partition, string name);
    }
}
