using System;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the asynchronous function on the thread pool and blocks until it ends, so a caller
        /// on a UI thread cannot deadlock on its own context; failures are rethrown.
        /// </summary>
        public static void RunSync(Func<Task> function)
        {
            Task.Run(function).GetAwaiter().GetResult();
        }
    }
}
