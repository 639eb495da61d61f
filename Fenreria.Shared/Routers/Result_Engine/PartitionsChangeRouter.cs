using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Raises each change of the partitions (added or removed, renamed, activated) as an event; the partition manager is the sender.
    /// </summary>
    public class PartitionsChangeRouter : MarshalByRefObject, IPartitionsChange
    {
        public event Void_Object NumPartitionsChange;

        public event Void_Object PartitionNameChange;

        public event Void_Object ActivePartitionChange;

        void IPartitionsChange.NumPartitionsChanged(object sender) => NumPartitionsChange?.Invoke(sender);

        void IPartitionsChange.PartitionNameChanged(object sender) => PartitionNameChange?.Invoke(sender);

        void IPartitionsChange.ActivePartitionChanged(object sender) => ActivePartitionChange?.Invoke(sender);
    }
}
