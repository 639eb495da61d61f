/*
 * Base view model that ties the open, save and save-as commands to a file operation handler, and
 * keeps a UI copy of the tracker's recent-file list. Each command turns its argument into a
 * request and publishes it on an "opening" or "saving" subject, where subscribers may set Cancel.
 * It then runs the overridable Open, Save or SaveAs on a background task inside a loading or
 * storing context from the state broadcaster. Those methods catch failures and return the
 * exception rather than throwing, so the command can complete the request with it and publish the
 * outcome. The recent-file collection is built once in the constructor and then kept in step by
 * the tracker's removal and promotion streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix;
using EvsaLix.Extensions;
using EvsaLix.IO;
using EvsaLix.Results;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using DynamicData;
using DynamicData.Binding;
using JetBrains.Annotations;
using ReactiveUI;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Shared;
using EvsaLix.UI.ViewModels;
using System.IO;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// Subclasses supply the four Handle hooks. An override of Open, Save or SaveAs that throws
    /// instead of returning its exception would skip the request's completion and the
    /// after-notification.
    /// </summary>
    public abstract class PersistenceViewModel : ViewModelBase
    {
        [NotNull]
        private readonly EvsaLix.UI.UserInput.IFileOperationHandler _fileOperationHandler;
        /// <summary>
        /// Not readonly because ResetRecentFiles assigns a fresh instance.
        /// </summary>
        [NotNull]
        private ObservableCollectionExtended<FileViewModel> _recentFiles;
        /// <summary>
        /// Raised after every open that was not cancelled, whether it succeeded or failed.
        /// </summary>
        [NotNull]
        private readonly Subject<FileLoadRequest> _fileOpened;

        /// <summary>
        /// Raised before Open with the request, so a subscriber can set Cancel and skip the
        /// operation.
        /// </summary>
        [NotNull]
        private readonly Subject<FileLoadRequest> _fileOpening;

        /// <summary>
        /// Raised only for save or save-as requests that report success.
        /// </summary>
        [NotNull]
        private readonly Subject<FileRequest> _fileSaved;

        /// <summary>
        /// Raised before either kind of save, with the same cancel chance as the opening subject.
        /// </summary>
        [NotNull]
        private readonly Subject<FileRequest> _fileSaving;
        protected PersistenceViewModel(
            [NotNull] IFileTracker tracker, 
            [NotNull] EvsaLix.UI.UserInput.IFileOperationHandler fileOperationHandler,
            [NotNull] EvsaLix.UI.Configuration.IStateBroadcaster stateBroadcaster)
        {
            // The broadcaster is not stored, only captured by the command lambdas, so it is
            // checked here on its own.
            if (stateBroadcaster == null)
            {
                throw new ArgumentNullException(nameof(stateBroadcaster));
            }

            Tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
            _fileOperationHandler = fileOperationHandler ?? throw new ArgumentNullException(nameof(fileOperationHandler));

            // DisposeWith ties each subject to this view model's lifetime.
            _fileOpened = new Subject<FileLoadRequest>().DisposeWith(this);
            _fileSaved = new Subject<FileRequest>().DisposeWith(this);
            _fileOpening = new Subject<FileLoadRequest>().DisposeWith(this);
            _fileSaving = new Subject<FileRequest>().DisposeWith(this);

            // The argument may be a FileRequest, a string path, or anything else including null.
            // For example, passing "a.txt" builds new FileRequest("a.txt"), while null yields a
            // request built with no path.
            SaveAsCommand = ReactiveCommand.CreateFromTask<object>(   async fr =>
            {
                await Task.Run(async () =>
                {
                    // The storing context is disposed when the block exits, including on the early
                    // cancel return.
                    using (stateBroadcaster.NewStoringContext())
                    {
                        var request = fr as FileRequest;

                        if (fr is string path)
                        {
                            request = new FileRequest(path);
                        }

                        request = request ?? new FileRequest();
                            
                        _fileSaving.OnNext(request);

                        // A subscriber cancelled the save, so the request is completed without an
                        // exception and FileSaved is not raised.
                        if (request.Cancel)
                        {
                            request.Complete();
                            return request;
                        }

                        // Returns null both on success and when the handler declines, which sets
                        // Cancel; otherwise it returns the caught exception.
                        var exception = await SaveAs(request);
                        
                        // Marshals the requery to the UI thread so command CanExecute states
                        // refresh; the call is not awaited.
                        UserInterfaceTask.InvokeAsync(CommandManager.InvalidateRequerySuggested).Forget();
                        request.Complete(exception);

                        if (request.IsSuccessful)
                        {
                            _fileSaved.OnNext(request);
                        }

                        return request;
                    }
                });
            }).DisposeWith(this);

            // Same flow as save-as, but Save writes Tracker.CurrentFile rather than the request's
            // path.
            SaveCommand = ReactiveCommand.CreateFromTask<object>(async fr =>
            {
                await Task.Run(async () =>
                {
                    using (stateBroadcaster.NewStoringContext())
                    {
                        var request = fr as FileRequest;

                        if (fr is string path)
                        {
                            request = new FileRequest(path);
                        }

                        request = request ?? new FileRequest();

                        _fileSaving.OnNext(request);

                        if (request.Cancel)
                        {
                            request.Complete();
                            return request;
                        }

                        var exception = await Save(request);
                        
                        UserInterfaceTask.InvokeAsync(CommandManager.InvalidateRequerySuggested).Forget();
                        request.Complete(exception);

                        if (request.IsSuccessful)
                        {
                            _fileSaved.OnNext(request);
                        }
                        
                        return request;
                    }
                });
            }).DisposeWith(this);

            // A FileLoadRequest is used as given. A non-blank string or a FilePath is wrapped.
            // Anything else, such as "  " or null, gives a request with a null path, which Open
            // passes to the handler without its existence or support checks.
            OpenCommand = ReactiveCommand.CreateFromTask<object>(async fr =>
            {
                await Task.Run(async () =>
                {
                    using (stateBroadcaster.NewLoadingContext())
                    {
                        FileLoadRequest request;

                        if (fr is FileLoadRequest flr)
                        {
                            request = flr;
                        }
                        else if (fr is string path && string.IsNullOrWhiteSpace(path) == false)
                        {
                            request = new FileLoadRequest(path);
                        }
                        else if (fr is FilePath path2)
                        {
                            request = new FileLoadRequest(path2);
                        }
                        else
                        {
                            request = new FileLoadRequest(null);
                        }

                        _fileOpening.OnNext(request);

                        if (request.Cancel)
                        {
                            request.Complete();
                            return request;
                        }

                        var exception = await Open(request);
                
                        UserInterfaceTask.InvokeAsync(CommandManager.InvalidateRequerySuggested).Forget();
                        request.Complete(exception);

                        // Unlike the save commands, this fires whether or not the open succeeded,
                        // so subscribers must inspect the completed request.
                        _fileOpened.OnNext(request);
                        
                        return request;
                    }
                });
            }).DisposeWith(this);
            
            // Both tracker streams mutate the bound collection, so they are observed on the UI
            // scheduler; the subscriptions are released with the view model.
            AddDisposable(tracker.RecentFiles.PathRemoved
                .ObserveOnUIScheduler()
                .Subscribe(RemovePath));

            AddDisposable(tracker.RecentFiles.PathPromoted
                .ObserveOnUIScheduler()
                .Subscribe(PromotePath));

            // Fills the collection from the tracker's current recent-file list.
            ResetRecentFiles();
        }

        [NotNull]
        protected IFileTracker Tracker { get; }

        /// <summary>
        /// Items are FileLoadRequest instances exposed as their FileRequest base type.
        /// </summary>
        [NotNull]
        public IObservable<FileRequest> FileOpened => _fileOpened;

        [NotNull]
        public IObservable<FileRequest> FileOpening => _fileOpening;

        [NotNull]
        public IObservable<FileRequest> FileSaved => _fileSaved;

        [NotNull]
        public IObservable<FileRequest> FileSaving => _fileSaving;

        [NotNull]
        public ReactiveCommand<object, Unit> OpenCommand { get; }

        /// <summary>
        /// Gets the recent files.
        /// </summary>
        /// <value>The recent files.</value>
        [NotNull]
        public IReadOnlyList<FileViewModel> RecentFiles => _recentFiles;

        /// <summary>
        /// Gets the SaveAs command.
        /// </summary>
        /// <value>The SaveAs command.</value>
        [NotNull]
        public ReactiveCommand<object, Unit> SaveAsCommand { get; }
        
        /// <summary>
        /// Gets the Save command.
        /// </summary>
        /// <value>The Save command.</value>
        [NotNull]
        public ReactiveCommand<object, Unit> SaveCommand { get; }

        /// <summary>
        /// Asks the handler whether the path is supported, given the tracker.
        /// </summary>
        public bool CanOpenFile(string path) => _fileOperationHandler.CanOpenFile(Tracker, path);
        
        /// <summary>
        /// A handler result of false returns null like success but skips HandleSucessfulOpen.
        /// Unlike the save methods, it does not set Cancel.
        /// </summary>
        protected virtual async Task<Exception> Open([NotNull] FileRequest fileRequest)
        {
            try
            {
                // Both checks run only for a non-null path: a missing file raises
                // FileNotFoundException and an unsupported one raises InvalidOperationException,
                // and both are caught below.
                if (fileRequest.FilePath != null && Tracker.FileSystem.File.Exists(fileRequest.FilePath) == false)
                {
                    throw new FileNotFoundException();
                }

                if (fileRequest.FilePath != null && CanOpenFile(fileRequest.FilePath) == false)
                {
                    throw new InvalidOperationException("The file is not supported.");
                }
                
                // The handler call is moved onto the thread pool in addition to the command's own
                // Task.Run.
                var openSuccess = await Task.Run(() => _fileOperationHandler.Open(Tracker, fileRequest.FilePath));
                
                if (openSuccess == false)
                {
                    return null;
                }
                
                HandleSucessfulOpen();
            }
            catch (Exception ex)
            {
                // Logs the failure, lets the subclass react, and hands the exception back for the
                // command to attach to the request.
                Logger.Error(ex, "Failed to open file {File}", fileRequest.FilePath);
                HandleOpenError(ex);
                return ex;
            }

            return null;
        }

        protected virtual async Task<Exception> Save([NotNull] FileRequest fileRequest)
        {
            try
            {
                // The request's FilePath plays no part in the write and appears only in the log
                // message.
                var saveSuccess = await Task.Run(() => _fileOperationHandler.Save(Tracker, Tracker.CurrentFile));

                if (saveSuccess == false)
                {
                    // Marks the declined save as cancelled so callers can tell it apart from a
                    // completed one.
                    fileRequest.Cancel = true;
                    return null;
                }

                HandleSucessfulSave();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to save file {File}", fileRequest.FilePath);
                HandleSaveError(ex);
                return ex;
            }

            return null;
        }

        protected virtual async Task<Exception> SaveAs([NotNull] FileRequest fileRequest)
        {
            try
            {
                // Passes the request's path to the handler as is, which may be null when the
                // command received no path.
                var saveSuccess = await Task.Run(() => _fileOperationHandler.SaveAs(Tracker, fileRequest.FilePath));
                
                if (saveSuccess == false)
                {
                    fileRequest.Cancel = true;
                    return null;
                }

                HandleSucessfulSave();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to save file {File}", fileRequest.FilePath);
                HandleSaveError(ex);
                return ex;
            }

            return null;
        }

        protected abstract void HandleOpenError(Exception ex);

        protected abstract void HandleSaveError(Exception ex);

        protected abstract void HandleSucessfulOpen();

        protected abstract void HandleSucessfulSave();

        /// <summary>
        /// Promotes (or inserts) the specified path within the recent files.
        /// </summary>
        /// <param name="path">The path.</param>
        private void PromotePath(string path)
        {
            // Matches by exact string equality and takes the first entry found.
            var file = RecentFiles.FirstOrDefault(f => f.FilePath == path);

            if (file != null)
            {
                // An existing entry keeps its view model and moves to the top; for [a, b, c],
                // promoting c gives [c, a, b]. A new path is inserted at index 0.
                _recentFiles.Move(_recentFiles.IndexOf(file), 0);
                return;
            }

            _recentFiles.Insert(0, new FileViewModel(path, Tracker.FileSystem));
        }

        /// <summary>
        /// Removes the specified path from the recent files.
        /// </summary>
        /// <param name="path">The path.</param>
        private void RemovePath(string path)
        {
            // A path that is not in the list is ignored.
            var file = RecentFiles.FirstOrDefault(f => f.FilePath == path);

            if (file != null)
            {
                _recentFiles.Remove(file);
            }
        }

        /// <summary>
        /// Resets the recent files.
        /// </summary>
        private void ResetRecentFiles()
        {
            // Replaces the instance that RecentFiles returns, so a reference taken before this
            // call would not see later changes; only the constructor calls it.
            _recentFiles = new ObservableCollectionExtended<FileViewModel>();

            foreach (var filePath in Tracker.RecentFiles.RecentFiles)
            {
                _recentFiles.Add(new FileViewModel(filePath, Tracker.FileSystem));
            }
        }
    }
}
