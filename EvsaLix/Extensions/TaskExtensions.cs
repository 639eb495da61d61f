using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets the task run on without being awaited; its failure is observed so it is not
        /// reported as unobserved.
        /// </summary>
        public static void Forget(this Task task)
        {
            task?.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
