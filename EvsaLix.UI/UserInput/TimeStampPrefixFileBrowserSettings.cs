/*
 * Carries the settings store, file system and setting path a file dialog uses, plus a file-name
 * prefix. The constructor throws ArgumentNullException for a null store, file system or path, but
 * keeps any prefix as given, null included.
 */
using System;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// File dialog settings whose suggested file name is the prefix followed by a time stamp.
    /// </summary>
    public class TimeStampPrefixFileBrowserSettings : IFileBrowserSettings
    {
        public TimeStampPrefixFileBrowserSettings(IDirectState appSettings, IFileSystem fileSystem, SettingPath path, string prefix)
        {
            AppSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Prefix = prefix;
        }

        public IDirectState AppSettings { get; }

        public IFileSystem FileSystem { get; }

        public SettingPath Path { get; }

        public string Prefix { get; }
    }
}
