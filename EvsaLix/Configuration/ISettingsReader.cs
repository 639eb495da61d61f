using System.Threading.Tasks;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Reads saved settings.
    /// </summary>
    public interface ISettingsReader
    {
        /// <summary>
        /// The state saved under the path; empty, never null, when nothing was saved there.
        /// </summary>
        Task<IPersistentStateDictionary> ReadState(SettingPath path);
    }
}
