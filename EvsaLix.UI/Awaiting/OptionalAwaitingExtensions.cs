using System;
using System.Threading.Tasks;
using DynamicData.Kernel;

namespace EvsaLix.UI.Awaiting
{
    public static class OptionalAwaitingExtensions
    {
        /// <summary>
        /// Runs the asynchronous action on the value, if there is one; the task ends when the
        /// action has ended, at once when there is no value.
        /// </summary>
        public static Task Match<T>(this Optional<T> optional, Func<T, Task> some)
        {
            return optional.HasValue ? some(optional.Value) : Task.CompletedTask;
        }
    }
}
