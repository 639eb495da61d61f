/*
 * Declares how a state dictionary is saved, asynchronously, under a setting path.
 */
using System.Threading.Tasks;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Saves settings.
    /// </summary>
    public interface ISettingsWriter
    {
        Task PersistSettings(SettingPath path, IPersistentStateDictionary state);
    }
}
