using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    public static class EnumerableForEachExtensions
    {
        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
