namespace Fenreria.Interfaces.Setup
{
    public enum PersisterStatus
    {
        Success,
        /// <summary>The file could not be written or read, or holds no such entry.</summary>
        FileBased_Core_GenericError,
        NoError = Success,
    }
}
