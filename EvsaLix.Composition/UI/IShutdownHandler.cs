using System.Threading.Tasks;

namespace EvsaLix.UI
{
    /// <summary>
    /// Asked before the program closes, and told when it does.
    /// </summary>
    public interface IShutdownHandler
    {
        /// <summary>
        /// True to keep the program open; the handlers after it are then not asked.
        /// </summary>
        Task<bool> ShouldCancelShutdown(ShutdownNotification request);

        /// <summary>
        /// The program is closing: no handler cancelled.
        /// </summary>
        Task HandleShutdown(ShutdownNotification notification);
    }
}
