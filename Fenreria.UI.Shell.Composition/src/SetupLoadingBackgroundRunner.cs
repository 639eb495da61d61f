/*
 * Runs as a startup background runner that loads the application's setup and then either opens a
 * file given on the command line or connects. It first subscribes to the "Setup" load and store
 * broadcasts, so the core logic trunk's state moves in and out with the setup. It then sorts the
 * command-line file into a setup or a snapshot by its extension. Progress is split into two
 * shares: the setup load reports through the second share, and the first is completed when both
 * loads have finished. The setup is always loaded before any snapshot is opened.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views;

namespace Fenreria.UI.Shell.Composition
{
    public sealed class SetupLoadingBackgroundRunner : IBackgroundRunner
    {
        private readonly IAppLogger _appLogger;
        private readonly ApplicationArguments _arguments;
        private readonly ICoreLogicTrunk _coreLogicTrunk;
        private readonly DataPersistenceViewModel _persistenceViewModel;
        private readonly ISetupTracker _setupTracker;
        private readonly IStartupSetupLoader _startupSetupLoader;
        private readonly IStateBroadcaster _stateBroadcaster;

        public SetupLoadingBackgroundRunner(IStateBroadcaster stateBroadcaster, ISetupTracker setupTracker, ICoreLogicTrunk coreLogicTrunk, ApplicationArguments arguments, IStartupSetupLoader startupSetupLoader, IAppLogger appLogger, DataPersistenceViewModel persistenceViewModel)
        {
            _stateBroadcaster = stateBroadcaster ?? throw new ArgumentNullException(nameof(stateBroadcaster));
            _setupTracker = setupTracker ?? throw new ArgumentNullException(nameof(setupTracker));
            _coreLogicTrunk = coreLogicTrunk ?? throw new ArgumentNullException(nameof(coreLogicTrunk));
            _arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
            _startupSetupLoader = startupSetupLoader ?? throw new ArgumentNullException(nameof(startupSetupLoader));
            _appLogger = appLogger ?? throw new ArgumentNullException(nameof(appLogger));
            _persistenceViewModel = persistenceViewModel ?? throw new ArgumentNullException(nameof(persistenceViewModel));
        }

        /// <summary>
        /// Places this runner two steps after the shell's base sequence value among the background
        /// runners.
        /// </summary>
        public Sequence Sequence { get; } = BackgroundRunnerSequences.Shell + 2;

        public async Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
        {
            // Both hooks are subscribed before LoadSetup runs, so any "Setup" state broadcast
            // while the setup loads already reaches the trunk.
            HookConfigurationLoad();
            HookConfigurationStore();

            string incomingSetup = null;
            string incomingFile = null;

            // Each Split call takes the next share of the caller's progress, so the first share
            // goes to fileLoadProgress and the second to setupLoadProgress.
            ProgressSplitter progressSplitter = new ProgressSplitter(progressChangeHandler);

            IProgressContext fileLoadProgress = progressSplitter.Split();
            IProgressContext setupLoadProgress = progressSplitter.Split();

            // With no file argument, both incoming values stay null: the last or default setup is
            // loaded and a connection follows unless SkipConnect is set.
            if (!string.IsNullOrEmpty(_arguments.File))
            {
                if (File.Exists(_arguments.File))
                {
                    string ext = Path.GetExtension(_arguments.File);
                    // Path.GetExtension keeps the leading dot, so "plan.abc" gives ".abc", which
                    // becomes "abc" before the loader looks it up.
                    if (ext != null) ext = ext.Replace(".", string.Empty);

                    // A null result, meaning no known type, falls to the default branch, which
                    // only logs a warning.
                    PersistenceType? incomingType = _startupSetupLoader.GetPersistenceType(ext);

                    switch (incomingType)
                    {
                        case PersistenceType.Setup:
                            // setup
                            incomingSetup = _arguments.File;
                            break;
                        case PersistenceType.Snapshot:
                            // image
                            incomingFile = _arguments.File;
                            break;
                        default:
                            _appLogger.Warning($"The command line specified file ({_arguments.File}) does not have a matching extension and will not be loaded.");
                            break;
                    }
                }
                else
                {
                    _appLogger.Warning($"The command line specified file ({_arguments.File}) does not exist and will not be loaded.");
                }
            }

            // The disposable returned by Complete is held until both awaited tasks end, so the
            // first progress share finishes only after the file step too.
            using (fileLoadProgress.Complete())
            {
                // The token is only passed to Task.Run, so it can stop a step that has not started
                // but does not interrupt LoadSetup once it is running.
                await Task.Run(() => LoadSetup(setupLoadProgress, incomingSetup), cancellationToken).ConfigureAwait(false);

                // The file must be loaded after config in case it is JDXA with instructions
                await Task.Run(() => LoadFileAsync(incomingFile), cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Either opens the snapshot from the command line after preparing the loader, or connects
        /// without a target unless SkipConnect is set.
        /// </summary>
        private async Task LoadFileAsync(string incomingFile)
        {
            if (incomingFile != null)
            {
                // The incoming file was specified on the command line so I have to wait until all loading is complete.
                _startupSetupLoader.PrepareForFileLoad();
                FileLoadRequest fileRequest = new FileLoadRequest(incomingFile);
                await _persistenceViewModel.OpenFromStartAsync(fileRequest);
            }
            else
            {
                if (_arguments.SkipConnect)
                {
                    return;
                }

                // Connect is called only when no snapshot was given, so opening a snapshot never
                // triggers this default connect.
                _startupSetupLoader.Connect(null);
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each load notification for "Setup" hands its state to the trunk, but only if the trunk
        /// implements IPersistent; otherwise the notification is ignored.
        /// </summary>
        private void HookConfigurationLoad()
        {
            _stateBroadcaster.LoadStateForKey("Setup")
                             .Subscribe(n =>
                                        {
                                            if (_coreLogicTrunk is IPersistent persistentTrunk)
                                            {
                                                persistentTrunk.SetState(n.State);
                                            }
                                        });
        }

        /// <summary>
        /// Each store notification for "Setup" gets every key of the trunk's current state copied
        /// into its state; a trunk without IPersistent, or one returning null state, adds nothing.
        /// </summary>
        private void HookConfigurationStore()
        {
            _stateBroadcaster.StoreStateForKey("Setup")
                             .Subscribe(n =>
                                        {
                                            IPersistentStateDictionary trunkState = null;
                                            if (_coreLogicTrunk is IPersistent loadedPersistentTrunk)
                                            {
                                                trunkState = loadedPersistentTrunk.GetState();
                                            }

                                            if (trunkState != null)
                                            {
                                                foreach (string key in trunkState.Keys)
                                                {
                                                    n.State.Add(key, trunkState[key]);
                                                }
                                            }
                                        });
        }

        /// <summary>
        /// An explicit setup file is used only when it is non-empty and still exists on disk;
        /// otherwise the tracker falls back to its last or default setup. Either way, progress is
        /// completed when the block exits.
        /// </summary>
        private void LoadSetup(IProgressChangeHandler progressChangeHandler, string settingsFile = null)
        {
            using (progressChangeHandler.Complete())
            {
                if (!string.IsNullOrEmpty(settingsFile) && File.Exists(settingsFile))
                {
                    IProgressUpdater progressUpdater = new HostStartProgressUpdater(progressChangeHandler);
                    _setupTracker.Load(settingsFile, progressUpdater);
                }
                else
                {
                    _setupTracker.LoadLastOrDefault(new HostStartProgressUpdater(progressChangeHandler));
                }
            }
        }

        /// <summary>
        /// Adapts the setup tracker's progress reports to the startup progress handler. Only
        /// setting Progress has an effect; IsCancelled is always false, Cancelled ignores
        /// subscribers, and Show, Dismiss and Dispose do nothing.
        /// </summary>
        private sealed class HostStartProgressUpdater : IProgressUpdater
        {
            private readonly IProgressChangeHandler _progressChangeHandler;
            private double _progress;

            public HostStartProgressUpdater(IProgressChangeHandler progressChangeHandler)
            {
                _progressChangeHandler = progressChangeHandler;
            }

            public bool Indeterminate { get; set; }

            public bool IsCancellable { get; set; }

            public bool IsCancelled => false;

            public double Progress
            {
                get => _progress;
                set
                {
                    _progress = value;
                    // The value is read as a percentage, so setting 50 reports half of this
                    // runner's setup share.
                    _progressChangeHandler.HandleProgressChange(EvsaLix.Progress.FromPercentage(value));
                }
            }

            public string ProgressMessage { get; set; }

            public event EventHandler Cancelled { add { } remove { } }

            public void Dismiss()
            {
            }

            public void Dispose()
            {
            }

            public void Show()
            {
            }
        }
    }
}
