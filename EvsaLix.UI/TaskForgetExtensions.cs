using System.Threading.Tasks;

namespace EvsaLix.UI
{
    /// <summary>
    /// Forget for the UI code that imports EvsaLix.UI rather than EvsaLix.Extensions (dialogs shown
    /// without waiting for them).
    /// </summary>
    public static class TaskForgetExtensions
    {
        public static void Forget(this Task task) => Extensions.TaskExtensions.Forget(task);
    }
}
