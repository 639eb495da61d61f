using System.IO;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// File operations, as <see cref="System.IO.File"/> offers them.
    /// </summary>
    public interface IFile
    {
        FileStream Open(string path, FileMode mode, FileAccess access, FileShare share);

        bool Exists(string path);

        void Delete(string path);
    }
}
