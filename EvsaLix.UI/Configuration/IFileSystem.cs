namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The file system, behind an interface so it can be replaced.
    /// </summary>
    public interface IFileSystem
    {
        IFile File { get; }

        IPath Path { get; }
    }
}
