using System;
using System.IO;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// A file shown to the user (e.g. in a recent files list): its path, name and folder, and
    /// whether it exists.
    /// </summary>
    public class FileViewModel : ViewModelBase
    {
        private readonly IFileSystem _fileSystem;
        private readonly bool? _exists;

        public FileViewModel(string filePath)
            : this(filePath, null)
        {
        }

        public FileViewModel(string filePath, IFileSystem fileSystem)
            : this(filePath, fileSystem, false)
        {
        }

        /// <summary>
        /// With checkExists, whether the file exists is read from the file system now; otherwise
        /// it is read each time Exists is asked.
        /// </summary>
        public FileViewModel(string filePath, IFileSystem fileSystem, bool checkExists)
        {
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            _fileSystem = fileSystem;
            if (checkExists)
            {
                _exists = fileSystem?.File.Exists(filePath) ?? File.Exists(filePath);
            }
        }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        public string Directory => Path.GetDirectoryName(FilePath);

        public bool Exists => _exists ?? _fileSystem?.File.Exists(FilePath) ?? File.Exists(FilePath);

        public override string ToString() => FilePath;
    }
}
