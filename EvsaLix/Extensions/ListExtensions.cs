using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes every item that matches, and returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> match)
        {
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }
    }
}
