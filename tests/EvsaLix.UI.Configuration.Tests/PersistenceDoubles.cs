/*
 * Doubles for the file-persistence tests: a file proxy that records loads and writes a marker file
 * on save, a file handler for ".dat" files, a user-input provider that never prompts, and a
 * temporary folder. `DataHandler` works through `NoUserInput`, so every open or save must be given
 * its path directly. Any attempt to show a file dialog throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration.Tests
{
    /// <summary>
    /// A proxy that records what it loaded and writes a file when it saves.
    /// </summary>
    internal sealed class RecordingProxy : FileProxy
    {
        public RecordingProxy()
            : base(System.IO.FileSystem.Default, null)
        {
        }

        public List<string> Loaded { get; } = new List<string>();

        /// <summary>
        /// Nothing is read from the file; the path is only recorded so tests can check what was
        /// loaded.
        /// </summary>
        protected override void LoadCore(string file, IProgressUpdater progressUpdater) => Loaded.Add(file);

        /// <summary>
        /// Writes a real file, so the saved path exists on disk afterwards.
        /// </summary>
        protected override void SaveCore(string file, bool overwrite, IProgressUpdater progressUpdater) => File.WriteAllText(file, "saved");
    }

    internal sealed class DataHandler : FileOperationHandler
    {
        public DataHandler(IAppSettings appSettings)
            : base(new NoUserInput(), appSettings)
        {
        }

        protected override IReadOnlyList<FileFilter> GetOpenFilters() => new[] { new FileFilter("Data", "dat") };

        protected override IReadOnlyList<FileFilter> GetSaveFilters() => GetOpenFilters();

        /// <summary>
        /// Both preparation steps always answer `Continue`, so opening and saving go ahead without
        /// asking anything.
        /// </summary>
        protected override FileOperationHandlerPreparation PrepareForOpening(IFileProxy proxy, string path, IProgressUpdater progressUpdater) => FileOperationHandlerPreparation.Continue;

        protected override FileOperationHandlerPreparation PrepareForSaving(IFileProxy proxy, string path, IProgressUpdater progressUpdater) => FileOperationHandlerPreparation.Continue;
    }

    /// <summary>
    /// A user who is never asked: every path is given.
    /// </summary>
    internal sealed class NoUserInput : IUserInputProvider, IDialogHost
    {
        public IDialogHost MainDialogHost => this;

        public IMessageBox MessageBox => null;

        public ISnackbar Snackbar => null;

        public IAlertBar AlertBar => null;

        public ILightboxLauncher LightboxLauncher => null;

        public IProgressUpdater NewProgressUpdater() => new SilentProgress();

        /// <summary>
        /// Both prompts throw, so any open or save that was not given a path fails the test at
        /// once.
        /// </summary>
        public Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings) => throw new InvalidOperationException();

        public Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings) => throw new InvalidOperationException();

        /// <summary>
        /// Runs the work directly, with nothing shown.
        /// </summary>
        public Task ShowIndeterminateProgressAsync(string message, Func<Task> work) => work();

        public Task ShowFriendlyIOErrorMessage(string message, IOException exception) => Task.CompletedTask;
    }

    /// <summary>
    /// A folder of its own under the temp folder, deleted after the test.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "persist-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>
        /// Deletes the folder recursively, so any files a test left in it are removed too.
        /// </summary>
        public void Dispose() => Directory.Delete(Path, true);
    }
}
