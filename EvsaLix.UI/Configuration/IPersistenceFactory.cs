using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The file system, proxy, tracker and operation handler of each kind of file.
    /// </summary>
    public interface IPersistenceFactory
    {
        IFileSystem GetFileSystem(PersistenceType persistenceType);

        IFileProxy GetFileProxy(PersistenceType persistenceType);

        IFileTracker GetFileTracker(PersistenceType persistenceType);

        IFileOperationHandler GetFileOperationHandler(PersistenceType persistenceType);
    }
}
