using System.Threading.Tasks;

namespace EvsaLix.UI
{
    /// <summary>
    /// Something that does its work only while subscribed, subscribed and unsubscribed
    /// asynchronously.
    /// </summary>
    public interface IAsyncSubscribable
    {
        Task Subscribe();

        Task Unsubscribe();
    }
}
