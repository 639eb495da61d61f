using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each change of the logged partitions as an event; the partition logger is the sender.
    /// </summary>
    public class PartitionLoggingChangeRouter : SingletonRefObject, IPartitionLoggingChange
    {
        public event Void_Object PartitionLoggingChange;

        void IPartitionLoggingChange.PartitionLoggingChanged(object sender) => PartitionLoggingChange?.Invoke(sender);
    }
}
