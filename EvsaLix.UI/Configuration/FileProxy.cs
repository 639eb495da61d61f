using System;
using System.IO;
using EvsaLix.Extensions;
using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Base of the file proxies: refuses to load a missing file, marks the load or save as under
    /// way, and leaves reading and writing to <see cref="LoadCore"/> and <see cref="SaveCore"/>.
    /// </summary>
    public abstract class FileProxy : DisposableBase, IFileProxy
    {
        /// <param name="fileSystem">The file system the files are in.</param>
        /// <param name="fileOperationHandler">The handler that runs this proxy's operations.</param>
        protected FileProxy(IFileSystem fileSystem, IFileOperationHandler fileOperationHandler)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            FileOperationHandler = fileOperationHandler;
        }

        public IFileSystem FileSystem { get; }

        public bool IsLoading { get; private set; }

        public bool IsSaving { get; private set; }

        protected IFileOperationHandler FileOperationHandler { get; }

        public void Load(string file, IProgressUpdater progressUpdater)
        {
            if (file == null || !FileSystem.File.Exists(file))
            {
                throw new FileNotFoundException(SPResource.FileNotFound, file);
            }

            IsLoading = true;
            try
            {
                LoadCore(file, progressUpdater);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void Save(string file, bool overwrite, IProgressUpdater progressUpdater)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            IsSaving = true;
            try
            {
                SaveCore(file, overwrite, progressUpdater);
            }
            finally
            {
                IsSaving = false;
            }
        }

        protected void AddDisposable(IDisposable disposable)
        {
            disposable.DisposeWith(this);
        }

        protected abstract void LoadCore(string file, IProgressUpdater progressUpdater);

        /// <summary>
        /// Writes the file; overwrite false asks to add to an existing file where the format
        /// allows it.
        /// </summary>
        protected abstract void SaveCore(string file, bool overwrite, IProgressUpdater progressUpdater);
    }
}
