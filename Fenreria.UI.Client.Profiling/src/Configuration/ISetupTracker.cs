/*
 * Extends file tracking with a change flag, an auto-save flag and loading of the last or default
 * setup.
 */
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace Fenreria.UI.Client.Configuration
{
    public interface ISetupTracker : IFileTracker
    {
        bool HasChanges { get; }

        bool AutoSave { get; }

        void LoadLastOrDefault(IProgressUpdater progressUpdater);
    }
}
