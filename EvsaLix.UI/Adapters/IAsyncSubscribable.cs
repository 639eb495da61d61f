using System.Threading.Tasks;

namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// Something that is switched on and off asynchronously; the tasks finish once the
    /// subscription has changed.
    /// </summary>
    public interface IAsyncSubscribable
    {
        Task Subscribe();

        Task Unsubscribe();
    }
}
