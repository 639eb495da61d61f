/*
 * Small LINQ-style helpers: running an action per item, and testing for no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items) action(item);
        }

        /// <summary>
        /// Throws on a null sequence, which IsNullOrEmpty accepts.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();
    }
}
