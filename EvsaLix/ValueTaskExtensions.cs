using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvsaLix
{
    public static class ValueTaskExtensions
    {
        /// <summary>
        /// Completes when all the value tasks have completed; rethrows their failures.
        /// </summary>
        public static Task WhenAll(this IEnumerable<ValueTask> tasks) => Task.WhenAll(tasks.Select(t => t.AsTask()));
    }
}
