using System;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Opens and saves one kind of file through a proxy (or a tracker), asking the user for the
    /// path when none is given. Each returns false when the user gave up, and throws when the
    /// operation failed.
    /// </summary>
    public interface IFileOperationHandler
    {
        /// <summary>
        /// The paths opened.
        /// </summary>
        IObservable<string> Opened { get; }

        bool Open(IFileProxy fileProxy, string path);

        bool Save(IFileProxy fileProxy, string path);

        bool SaveAs(IFileProxy fileProxy, string path);

        bool CanOpenFile(IFileProxy fileProxy, string path);
    }
}
