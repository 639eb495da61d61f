using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Raises each change of a partition's size or place as an event; the partition is the sender.
    /// </summary>
    public class PartitionChangeRouter : MarshalByRefObject, IPartitionChange
    {
        public event Void_Object FormatChange;

        void IPartitionChange.FormatChanged(object sender) => FormatChange?.Invoke(sender);
    }
}
