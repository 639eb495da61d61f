using System.Threading.Tasks;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Something whose state is saved and restored asynchronously.
    /// </summary>
    public interface IAsyncPersistent
    {
        Task<IPersistentStateDictionary> GetStateAsync();

        Task SetStateAsync(IPersistentStateDictionary state);
    }
}
