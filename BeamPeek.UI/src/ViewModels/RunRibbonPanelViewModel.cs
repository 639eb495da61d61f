/*
 * Backs the run ribbon: it exposes Start, Abort and Finish commands plus flags that say which are
 * available, derived from the run manager's status, the connector's connected device and the
 * save/load status. The constructor registers a router with each of those three services, attaches
 * handlers to it and calls EventRefresh through it. Every handler rejects an unexpected sender
 * with InvalidOperationException and otherwise recomputes the affected flags. Starting a run first
 * offers to save unsaved run data, then shows a pre-run checklist unless a persisted setting
 * suppresses it, and only then asks the run manager to start on a thread-pool task.
 */
using BeamPeek;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common.Routers;
using static BeamPeek.Interfaces.Events;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeekCommon.Routers;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;

namespace BeamPeek.UI.ViewModels
{
    public class RunRibbonPanelViewModel : BeamPeekDataPersistenceViewModel
    {
        private readonly IBeamPeekRunManager _runManager;
        private RunStatus _runStatus;
        private bool _startRunAvailable;
        private bool _abortRunAvailable;
        private bool _finishRunAvailable;
        private bool _isConnected;

        private TaskCancelerSource _abortCancellationTokenSource = new TaskCancelerSource();
        /// <summary>
        /// Holds the checklist suppression flag. It is read from settings in the constructor and
        /// set by the checklist dialog, and it is written back only when it becomes true.
        /// </summary>
        private bool _dontShowAgain = false;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// ShowAgainPath and DontShowKey together address the persisted suppression flag used by
        /// LoadSettings and SaveSettings.
        /// </summary>
        public static readonly SettingPath ShowAgainPath = SettingPath.Create("PreRunChecklist");
        public static readonly string DontShowKey = "DontShowChecklistAgain";
        private readonly IFrameBuffer _frameBuffer;
        private readonly IBeamPeekSaveLoad _bpSaveLoad;
        IFileOperationHandler _pFileOperator;
        private readonly IFileProxy _fileProxy;
        private readonly IDialogHost _dialogHost;
        private readonly IBeamPeekConnector _bpConnector;

        public RunRibbonPanelViewModel(IBeamPeekRunManager runManager, IBeamPeekSaveLoad bpsaveLoad, IFrameBuffer frameBuffer,
            IFileOperationHandler pFileOperator, IFileProxy fileProxy, IDialogHost dialogHost, IFileTracker fileTracker, 
            IStateBroadcaster stateBroadcaster, IBeamPeekConnector bpConnector, IAppSettings appSettings)
            : base(bpsaveLoad, fileTracker, pFileOperator, stateBroadcaster, runManager)
        {
            // Each service stored in this class is required, and a null one fails construction
            // with InvalidOperationException naming the missing interface; fileTracker and
            // stateBroadcaster are only passed to the base class.
            _runManager = runManager ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IBeamPeekRunManager)}");
            _bpSaveLoad = bpsaveLoad ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IBeamPeekSaveLoad)}");
            _pFileOperator = pFileOperator ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IFileOperationHandler)}");
            _frameBuffer = frameBuffer ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IFrameBuffer)}");
            _fileProxy = fileProxy ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IFileProxy)}");
            _dialogHost = dialogHost ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IDialogHost)}");
            _bpConnector = bpConnector ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IBeamPeekConnector)}");
            _appSettings = appSettings ?? throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} failed to get {nameof(IAppSettings)}");

            // Subscribe to load/save state changes
            var bpaRouter = new SaveLoadRouter();
            // The handler is attached before EventRefresh, so any status event raised by the
            // refresh is handled.
            bpaRouter.SaveLoadStatusChange += LoadSaveStatusChanged;
            // If the save/load service refuses the callback, construction fails instead of leaving
            // the view model without load/save updates.
            if (_bpSaveLoad.AddCallback(bpaRouter) == false)
            {
                throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} can't add callback to IBeamPeekSaveLoad");
            }
            _bpSaveLoad.EventRefresh(bpaRouter);

            // Each command runs its async method; DisposeWith ties the command's lifetime to this
            // view model.
            StartRunCommand = ReactiveCommand.CreateFromTask(async () => { await StartRun().ConfigureAwait(false); }).DisposeWith(this);
            AbortCommand = ReactiveCommand.CreateFromTask(async () => { await AbortRun().ConfigureAwait(false); }).DisposeWith(this);
            FinishRunCommand = ReactiveCommand.CreateFromTask(async () => { await FinishRun().ConfigureAwait(false); }).DisposeWith(this);

            // Subscribe to run status changes
            var rmRouter = new BeamPeekRunManagerRouter();
            // Both run manager handlers are attached after registration but before EventRefresh,
            // so the refresh can set the run status and Finish flags.
            if (_runManager.AddCallback(rmRouter) == false)
            {
                throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} can't add callback to IBeamPeekRunManager");
            }
            rmRouter.RunStatusChange += OnRunStatusChange;
            rmRouter.RunFinishAvailableChange += OnRunAvailibilityChange;
            _runManager.EventRefresh(rmRouter);

            var bpRouter = new ConnectedDeviceChangeRouter();
            // Connected-device changes drive IsConnected and StartRunAvailable through
            // UpdateIsConnected.
            if (_bpConnector.AddCallback(bpRouter) == false)
            {
                throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} can't add callback to IBeamPeekConnector");
            }
            bpRouter.ConnectedDeviceChanged += ConnRouter_ConnectedDeviceChanged;
            _bpConnector.EventRefresh(bpRouter);

            // LoadSettings must run before any StartRun so the checklist flag reflects the stored
            // value.
            LoadSettings();

            // Sets IsConnected and StartRunAvailable from current state, even if no refresh raised
            // an event.
            UpdateIsConnected();
        }

        private void LoadSaveStatusChanged(object sender)
        {
            // Only events from the injected save/load instance are accepted; the check compares
            // references.
            if (sender != _bpSaveLoad)
            {
                throw new InvalidOperationException("Incorrect object fired LoadBPInfoChange event");
            }
            else
            {
                UpdateIsConnected();
            }
        }

        private void ConnRouter_ConnectedDeviceChanged(object sender)
        {
            // Any IBeamPeekConnector sender is accepted, but UpdateIsConnected reads state from
            // the injected connector, not from the sender.
            IBeamPeekConnector connectedDevice = sender as IBeamPeekConnector;
            if (connectedDevice == null)
            {
                throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} expected caller of type {nameof(IBeamPeekConnector)}");
            }
            else
            {
                UpdateIsConnected();
            }
        }

        private void OnRunAvailibilityChange(object sender)
        {
            IBeamPeekRunManager runManager = sender as IBeamPeekRunManager;
            if (runManager == null)
            {
                throw new InvalidOperationException($"{nameof(RunRibbonPanelViewModel)} expected caller of type {nameof(IBeamPeekRunManager)}");
            }

            // The Finish flag is read from the sender rather than the stored run manager.
            FinishRunAvailable = runManager.FinishAvailable;
        }

        private void OnRunStatusChange(object sender)
        {
            IBeamPeekRunManager runManager = sender as IBeamPeekRunManager;
            if (runManager == null)
            {
                throw new InvalidOperationException("Run status event change came from incorrect object");
            }

            CurrentRunStatus = runManager.Status;
            // Abort is available only while the status is Running. UpdateIsConnected then
            // recomputes StartRunAvailable, which also depends on run status.
            AbortRunAvailable = runManager.Status == RunStatus.Running;
            FinishRunAvailable = runManager.FinishAvailable;
            UpdateIsConnected();
        }

        private void LoadSettings()
        {
            // A missing or unreadable setting leaves the flag false, so the checklist is shown.
            if (!_appSettings.TryGetValue(ShowAgainPath, DontShowKey, out _dontShowAgain))
            {
                _dontShowAgain = false;
            }
        }

        private void SaveSettings()
        {
            // This class calls this only after the user chooses to suppress the checklist, so
            // false is never written back here.
            _appSettings.SetValue(ShowAgainPath, DontShowKey, _dontShowAgain);
        }

        public ReactiveCommand<Unit, Unit> StartRunCommand { get; }
        public ReactiveCommand<Unit, Unit> AbortCommand { get; }
        public ReactiveCommand<Unit, Unit> FinishRunCommand { get; }

        /// <summary>
        /// Set only by UpdateIsConnected.
        /// </summary>
        public bool StartRunAvailable
        {
            get { return _startRunAvailable; }
            set { UpdateProperty(ref _startRunAvailable, value); }
        }

        /// <summary>
        /// Set only by OnRunStatusChange.
        /// </summary>
        public bool AbortRunAvailable
        {
            get { return _abortRunAvailable; }
            set { UpdateProperty(ref _abortRunAvailable, value); }
        }

        /// <summary>
        /// Set by both run manager handlers from the run manager's FinishAvailable.
        /// </summary>
        public bool FinishRunAvailable
        {
            get { return _finishRunAvailable; }
            set { UpdateProperty(ref _finishRunAvailable, value); }
        }

        public RunStatus CurrentRunStatus
        {
            get { return _runStatus; }
            set { UpdateProperty(ref _runStatus, value); }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                UpdateProperty(ref _isConnected, value);
            }
        }

        /// <summary>
        /// A run can be started only when a device is connected. Loaded data counts as blocking
        /// only when no device is connected, so a connected device enables Start unless a run is running.
        /// </summary>
        private void UpdateIsConnected()
        {
            bool isDeviceConnected = (_bpConnector.ConnectedDevice != null);
            bool isLoadedState = (_bpConnector.ConnectedDevice == null) && (_bpSaveLoad.Status == BPSaveLoadStatus.DataLoaded) && (_bpSaveLoad.LoadedBPInfo != null);
            IsConnected = (!isLoadedState) && isDeviceConnected;
            // For example, a connected device with status Running gives IsConnected true but
            // StartRunAvailable false; with no device, both are false whatever the run status.
            StartRunAvailable = IsConnected && _runManager.Status != RunStatus.Running;
        }

        private async Task StartRun()
        {
            if (_bpSaveLoad.HasUnsavedData == true)
            {
                bool save = false;
                bool cancel = false;
                // Save sets save, Discard leaves it false, and Cancel, the focused non-primary
                // action, or dismissing the lightbox sets cancel.
                await _dialogHost.LightboxLauncher.LaunchActionLightbox(lightbox =>
                {
                    lightbox.SetContent(BeamPeek.UI.Properties.Resources.UnsavedRunDataBody);
                    lightbox.Caption = BeamPeek.UI.Properties.Resources.UnsavedRunData;
                    lightbox.AddAction(BeamPeek.UI.Properties.Resources.SaveRunMsg, lb =>
                    {
                        save = true;
                    });
                    lightbox.AddAction(BeamPeek.UI.Properties.Resources.Discard, lb =>
                    {
                        save = false;
                    });
                    lightbox.AddAction(EvsaLix.UI.SPResource.Cancel, lb =>
                    {
                        cancel = true;
                    }, primaryAction: false, isFocused: true);
                },
                lightbox =>
                {
                    if (lightbox.IsDismissed)
                    {
                        cancel = true;
                    }
                }, UserInputPriority.High).ConfigureAwait(false);
                // Cancelling or dismissing ends StartRun without starting a run.
                if (cancel == true)
                {
                    return;
                }

                if (save == true)
                {
                    // The save goes through the base class Save with a FileRequest built from
                    // null.
                    FileRequest fileRequest = new FileRequest(null);

                    Exception saveResult = await Save(fileRequest);
                    // If data is still unsaved after Save, the run is not started; this covers a
                    // save that failed or did not complete.
                    if (_bpSaveLoad.HasUnsavedData)
                    {
                        return;
                    }
                    else
                    {
                        await Task.FromResult(saveResult);
                    }
                }
            }

            if (_dontShowAgain == false)
            {
                bool cont = true;
                // Continue and Dont Show Again both leave cont true, so either lets the run start;
                // Cancel or dismissing sets cont false.
                await _dialogHost.LightboxLauncher.LaunchActionLightbox(lightbox =>
                {
                    lightbox.SetContent("To avoid damage to your BeamPeek device check the following before each run." +
                    "\n• Verify your lens coating is correct for your wavelength." +
                    "\n• Verify your lens focal length is acceptable for your laser's divergence." +
                    "\n• Verify the alignment of your beam is acceptable for your lens." +
                    "\n• Verify your ND filter is correct for your laser's power output." +
                    "\n• Verify that your build plate is not below the focal plane offset.");
                    lightbox.Caption = "Pre-Run Checklist";
                    lightbox.AddAction("Continue", false);
                    lightbox.AddAction("Cancel", lb =>
                    {
                        cont = false;
                    });
                    lightbox.AddAction("Dont Show Again", lb =>
                    {
                        _dontShowAgain = true;
                    });
                },
                lightbox =>
                {
                    if (lightbox.IsDismissed)
                    {
                        cont = false;
                    }
                }, UserInputPriority.High).ConfigureAwait(false);
                if (cont == false)
                {
                    return;
                }

                // Reaching this point with the flag true means the user chose Dont Show Again in
                // this dialog, since the block runs only when the flag started false.
                if (_dontShowAgain == true)
                {
                    SaveSettings();
                }
            }

            // Task.Run moves the run manager's StartRun call off the calling thread; AbortRun and
            // FinishRun do the same for their calls.
            await Task.Run(() => _runManager.StartRun()).ConfigureAwait(false);
        }

        private async Task AbortRun()
        {
            await Task.Run(() => _runManager.AbortRun()).ConfigureAwait(false);
        }

        private async Task FinishRun()
        {
            await Task.Run(() => _runManager.FinishRun()).ConfigureAwait(false);
        }
    }
}
