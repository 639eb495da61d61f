using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    public static class ConcurrentQueueExtensions
    {
        /// <summary>
        /// Takes the items that are in the queue now, in queue order; items queued meanwhile stay.
        /// </summary>
        public static IReadOnlyList<T> DequeueExisting<T>(this ConcurrentQueue<T> queue)
        {
            var count = queue.Count;
            var items = new List<T>(count);
            while (items.Count < count && queue.TryDequeue(out var item))
            {
                items.Add(item);
            }

            return items;
        }
    }
}
