using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    public static class Compare
    {
        /// <summary>
        /// A comparer that compares with the given function (e.g. for OrderBy).
        /// </summary>
        public static IComparer<T> WithComparison<T>(Comparison<T> comparison)
        {
            return Comparer<T>.Create(comparison ?? throw new ArgumentNullException(nameof(comparison)));
        }
    }
}
