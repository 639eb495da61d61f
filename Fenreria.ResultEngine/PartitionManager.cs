using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The partitions results are computed for; there is always the whole frame, "Full Frame".
    /// </summary>
    public class PartitionManager
    {
        public const string FullFrame = "Full Frame";

        private readonly List<IPartition> _partitions = new List<IPartition> { new Partition(FullFrame, FullFrame, 1, 1, 0, 0) };

        public IList<IPartition> Partitions => _partitions;

        /// <summary>
        /// The partition by id or name; null when there is none.
        /// </summary>
        public IPartition GetPartition(string partition)
        {
            return _partitions.FirstOrDefault(p => p.Id == partition || p.Name == partition);
        }
    }
}
