using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Loads and saves one kind of file.
    /// </summary>
    public interface IFileProxy
    {
        IFileSystem FileSystem { get; }

        bool IsLoading { get; }

        bool IsSaving { get; }

        void Load(string file, IProgressUpdater progressUpdater);

        void Save(string file, bool overwrite, IProgressUpdater progressUpdater);
    }
}
