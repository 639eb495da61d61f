/*
 * Opens and saves files for derived handlers, which supply the dialog filters and optional
 * preparation steps. Open and SaveAs fall back to a blocking file dialog when no path is given,
 * and a null answer from the dialog makes them return false. Each operation creates its own
 * progress updater on the main dialog host and asks the Prepare hook, which may cancel or
 * substitute a path. It then runs the proxy inside that updater's using block. A successful
 * operation publishes its path on Opened, Saved or SavedAs; those subjects, and anything passed to
 * AddDisposable, are disposed with the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Opens and saves one kind of file through a proxy: asks the user for the path when none is
    /// given (the file dialogs remember their folder in the application settings), refuses a
    /// missing file, lets the derived class prepare, then runs the proxy with a progress updater
    /// of the main dialog host and tells what was opened or saved.
    /// </summary>
    public abstract class FileOperationHandler : DisposableBase, IFileOperationHandler
    {
        private readonly IUserInputProvider _inputProvider;
        private readonly IAppSettings _appSettings;
        private readonly Subject<string> _opened;
        private readonly Subject<string> _saved;
        private readonly Subject<string> _savedAs;

        protected FileOperationHandler(IUserInputProvider inputProvider, IAppSettings appSettings)
        {
            _inputProvider = inputProvider ?? throw new ArgumentNullException(nameof(inputProvider));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _opened = new Subject<string>().DisposeWith(this);
            _saved = new Subject<string>().DisposeWith(this);
            _savedAs = new Subject<string>().DisposeWith(this);
        }

        public IObservable<string> Opened => _opened;

        /// <summary>
        /// The paths saved by <see cref="Save"/>.
        /// </summary>
        public IObservable<string> Saved => _saved;

        /// <summary>
        /// The paths saved by <see cref="SaveAs"/>.
        /// </summary>
        public IObservable<string> SavedAs => _savedAs;

        public bool Open(IFileProxy fileProxy, string path)
        {
            if (fileProxy == null)
            {
                throw new ArgumentNullException(nameof(fileProxy));
            }

            // A null path makes the user choose one; a null result means the user cancelled, so
            // false is returned without touching the proxy.
            path = path ?? PromptForOpenPath(fileProxy);
            if (path == null)
            {
                return false;
            }

            // Checked before any progress display is created, so a missing file fails here with a
            // FileNotFoundException carrying the path.
            if (!fileProxy.FileSystem.File.Exists(path))
            {
                throw new FileNotFoundException(SPResource.FileNotFound, path);
            }

            // The updater is disposed as soon as the load ends or throws, and always before Opened
            // fires.
            using (var progressUpdater = _inputProvider.MainDialogHost.NewProgressUpdater())
            {
                var preparation = PrepareForOpening(fileProxy, path, progressUpdater);
                if (preparation.Cancel)
                {
                    return false;
                }

                // A preparation with a null Path keeps the requested path: Continue loads "a.dat"
                // as asked, while a preparation whose Path is "b.dat" loads "b.dat".
                fileProxy.Load(preparation.Path ?? path, progressUpdater);
            }

            // Subscribers get the path that was given or chosen, not one substituted by the
            // preparation; nothing is published if Load throws.
            _opened.OnNext(path);
            return true;
        }

        /// <summary>
        /// Saves to the path; without one (nothing saved yet) this is <see cref="SaveAs"/>.
        /// </summary>
        public bool Save(IFileProxy fileProxy, string path)
        {
            if (path == null)
            {
                // Without a path the call becomes a Save As: the user is prompted, and success is
                // published on SavedAs rather than Saved.
                return SaveAs(fileProxy, null);
            }

            if (!SaveTo(fileProxy, path))
            {
                return false;
            }

            _saved.OnNext(path);
            return true;
        }

        public bool SaveAs(IFileProxy fileProxy, string path)
        {
            if (fileProxy == null)
            {
                throw new ArgumentNullException(nameof(fileProxy));
            }

            path = path ?? PromptForSavePath(fileProxy);
            // Short-circuits, so a cancelled dialog never reaches SaveTo.
            if (path == null || !SaveTo(fileProxy, path))
            {
                return false;
            }

            _savedAs.OnNext(path);
            return true;
        }

        public virtual bool CanOpenFile(IFileProxy fileProxy, string path)
        {
            return CanOpenFile(fileProxy.FileSystem, path);
        }

        public virtual bool CanOpenFile(string path)
        {
            return CanOpenFile(System.IO.FileSystem.Default, path);
        }

        protected void AddDisposable(IDisposable disposable)
        {
            // The disposable is released when this handler is disposed.
            disposable.DisposeWith(this);
        }

        protected abstract IReadOnlyList<FileFilter> GetOpenFilters();

        protected abstract IReadOnlyList<FileFilter> GetSaveFilters();

        /// <summary>
        /// Asked before a file is opened; a handler that needs no preparation continues.
        /// </summary>
        protected virtual FileOperationHandlerPreparation PrepareForOpening(IFileProxy proxy, string path, IProgressUpdater progressUpdater) => FileOperationHandlerPreparation.Continue;

        /// <summary>
        /// Asked before a file is saved; a handler that needs no preparation continues.
        /// </summary>
        protected virtual FileOperationHandlerPreparation PrepareForSaving(IFileProxy proxy, string path, IProgressUpdater progressUpdater) => FileOperationHandlerPreparation.Continue;

        private bool CanOpenFile(IFileSystem fileSystem, string path)
        {
            // GetExtension keeps the dot, giving ".CSV" for "x.CSV", and Matches strips it and
            // ignores case, so a filter listing "csv" accepts the file; a null path or a missing
            // file gives false before any filter is asked.
            return path != null
                && fileSystem.File.Exists(path)
                && GetOpenFilters().Any(f => f.Matches(fileSystem.Path.GetExtension(path)));
        }

        /// <summary>
        /// Runs one save with its own progress updater; returns false only when the preparation
        /// cancels, and lets exceptions from the proxy propagate to the caller.
        /// </summary>
        private bool SaveTo(IFileProxy fileProxy, string path)
        {
            using (var progressUpdater = _inputProvider.MainDialogHost.NewProgressUpdater())
            {
                var preparation = PrepareForSaving(fileProxy, path, progressUpdater);
                if (preparation.Cancel)
                {
                    return false;
                }

                // The dialog asked before overwriting, and a known file is saved over.
                fileProxy.Save(preparation.Path ?? path, true, progressUpdater);
            }

            return true;
        }

        private string PromptForOpenPath(IFileProxy fileProxy)
        {
            string chosen = null;
            // The callback is not called on cancel, so chosen stays null; GetResult blocks this
            // thread until the dialog task ends and rethrows its exception.
            _inputProvider.PromptToOpenFileAsync(p => chosen = p, new FiltersConfigurer(GetOpenFilters()), BrowserSettings(fileProxy))
                .GetAwaiter().GetResult();
            return chosen;
        }

        private string PromptForSavePath(IFileProxy fileProxy)
        {
            string chosen = null;
            // PromptToOverwriteConfigurer has the dialog confirm an existing target before it
            // returns the path.
            _inputProvider.PromptToSaveFileAsync(p => chosen = p, new FiltersConfigurer(GetSaveFilters()), new PromptToOverwriteConfigurer(), BrowserSettings(fileProxy))
                .GetAwaiter().GetResult();
            return chosen;
        }

        private IFileBrowserSettings BrowserSettings(IFileProxy fileProxy)
        {
            // The key is files, then the runtime type's name, then browse, so each derived handler
            // class remembers its own folder and all instances of one class share it.
            return new HandlerBrowserSettings(new AppSettingsState(_appSettings), fileProxy.FileSystem, SettingPath.Create("files", GetType().Name, "browse"));
        }

        /// <summary>
        /// Offers the handler's filters in the file dialog.
        /// </summary>
        private sealed class FiltersConfigurer : IFileBrowserConfigurer
        {
            private readonly IReadOnlyList<FileFilter> _filters;

            public FiltersConfigurer(IReadOnlyList<FileFilter> filters)
            {
                _filters = filters;
            }

            public void Configure(FileDialog dialog)
            {
                // Each filter renders as "Description (*.a;*.b)|*.a;*.b", and these are joined
                // with "|", so two filters give four pipe-separated parts.
                dialog.Filter = string.Join("|", _filters.Select(f => f.ToString()));
                // The first extension of the first filter that has any becomes the default: a
                // "Data" filter with "dat" and "bak" gives ".dat", and with no extensions at all
                // DefaultExt is empty.
                dialog.DefaultExt = _filters.SelectMany(f => f.Extensions).Select(e => "." + e).FirstOrDefault() ?? string.Empty;
                dialog.AddExtension = true;
            }
        }

        /// <summary>
        /// Holds the dialog settings for one prompt; unlike FileBrowserSettings, it takes its
        /// values without null checks.
        /// </summary>
        private sealed class HandlerBrowserSettings : IFileBrowserSettings
        {
            public HandlerBrowserSettings(IDirectState appSettings, IFileSystem fileSystem, SettingPath path)
            {
                AppSettings = appSettings;
                FileSystem = fileSystem;
                Path = path;
            }

            public IDirectState AppSettings { get; }

            public IFileSystem FileSystem { get; }

            public SettingPath Path { get; }
        }
    }
}
