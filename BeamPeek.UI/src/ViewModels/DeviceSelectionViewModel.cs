/*
 * Backs the device selection UI: it lists discovered BeamPeek devices, connects to a chosen one,
 * reports connection errors and lets the user edit the connected device's ID. Enumeration runs on
 * a worker thread and writes into a cache keyed by serial number. Changes to that cache are moved
 * to the UI scheduler before they reach the AvailableDevices binding. Callback routers registered
 * in the constructor turn connector, save/load and error-log notifications into updates of Status,
 * Name and AliasName. Status drives IsConnected, which in turn gates the source-info command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Common.Routers;
using BeamPeekCommon.Routers;
using EvsaLix.Results;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using DynamicData;
using ReactiveUI;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Hardware;

namespace BeamPeek.UI.ViewModels
{
    public class DeviceSelectionViewModel : ViewModelBase
    {
        private bool _enumeratingDevices;
        /// <summary>
        /// Keyed by serial number, so AddOrUpdate replaces an existing entry for the same device
        /// instead of adding a second one.
        /// </summary>
        private readonly DynamicData.SourceCache<BeamPeekDeviceViewModel, string> _devices = new SourceCache<BeamPeekDeviceViewModel, string>(x => x.SerialNumber);
        /// <summary>
        /// Filled by the binding set up in the constructor and exposed read-only as
        /// AvailableDevices.
        /// </summary>
        private readonly ReadOnlyObservableCollection<BeamPeekDeviceViewModel> _sortedDevices;
        /// <summary>
        /// Device the connector last reported as connected, or null if there is none. Enumeration
        /// uses it to mark the matching entry as connected.
        /// </summary>
        private IBPInfo _currentDevice;
        private IBeamPeekConnector _connector;
        private string _alias = String.Empty;
        private BeamPeekConnectionStatus _status;
        public IBeamPeekSaveLoad _bpSaveLoad;
        /// <summary>
        /// Device whose ID the source-info dialog shows and overwrites on Save.
        /// </summary>
        private readonly IBPDevice _device;

        /// <summary>
        /// Receives exceptions thrown by a connection attempt, so they do not fault ConnectCommand.
        /// </summary>
        private ConsoleExceptionHandler _consoleServiceExceptionHandler = new ConsoleExceptionHandler();
        private string _name;
        private bool _aliasIsValid;
        private bool _isConnected;
        private IErrorLog _errorLog;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="bpSaveLoad"></param>
        /// <param name="enumerator"></param>
        public DeviceSelectionViewModel(IBPEnumerator enumerator,
            IBeamPeekConnector connector,
            IBeamPeekSaveLoad bpSaveLoad,
            IBPDevice device,
            IErrorLog errorLog)
        {
            _errorLog = errorLog;
            // A null connector or save/load service fails construction at once with
            // ArgumentNullException.
            this._connector = connector ?? throw new ArgumentNullException(nameof(connector));
            this._bpSaveLoad = bpSaveLoad ?? throw new ArgumentNullException(nameof(bpSaveLoad));
            this._device = device;
            // Cache changes are moved to the UI scheduler before binding, because
            // UpdateAvailableDataSources runs inside Task.Run. The subscription is disposed
            // together with this view model.
            _devices.Connect()
                .ObserveOnUIScheduler()
                .Bind(out _sortedDevices)
                .Subscribe()
                .DisposeWith(this);
            // Takes the chosen device view model and returns that same instance once the
            // connection attempt has finished.
            this.ConnectCommand = ReactiveCommand.CreateFromTask<BeamPeekDeviceViewModel, BeamPeekDeviceViewModel>(this.ToggleConnection).DisposeWith(this);
            // This command can execute only while IsConnected is true. StartWith seeds the current
            // value, so CanExecute is correct before the first change is raised.
            this.ShowSourceInfoCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                await ShowSourceInfo().ConfigureAwait(false);
            },
            this.WhenAnyValue<DeviceSelectionViewModel, bool>(x => x.IsConnected).StartWith(IsConnected).ObserveOnUIScheduler()).DisposeWith(this);
            // The enumerator is captured by the lambda, and each run goes through the re-entrancy
            // guard in EnumerateDataSources.
            EnumerateCamerasCommand = ReactiveCommand.CreateFromTask(() => EnumerateDataSources(enumerator)).DisposeWith(this);
            ConnectedDeviceChangeRouter deviceConnectionChangeRouter = new ConnectedDeviceChangeRouter();

            // The router forwards connector notifications to DeviceConnectionChanged.
            connector.AddCallback(deviceConnectionChangeRouter);
            deviceConnectionChangeRouter.ConnectedDeviceChanged += DeviceConnectionChanged;
            // Called once directly, so a device that was already connected before this model
            // existed appears straight away.
            UpdateConnectedDevice(_connector);
            SaveLoadRouter saveLoadChangeRouter = new SaveLoadRouter();
            // If the save/load service refuses the callback, construction stops with
            // InvalidOperationException.
            if (!_bpSaveLoad.AddCallback(saveLoadChangeRouter))
            {
                throw new InvalidOperationException("DeviceSelectionViewModel can't add callback to IBeamPeekSaveLoad");
            }
            saveLoadChangeRouter.LoadBPInfoChange += Router_LoadBPInfoChange;

            // Error-log notifications are routed to OnError.
            ErrorRouter errorRouter = new ErrorRouter();
            errorRouter.ErrorOccurrance += OnError;
            _errorLog.AddCallback(errorRouter);
        }

        /// <summary>
        /// Only the listed connection-related error IDs open a dialog; any other logged error is
        /// ignored here.
        /// </summary>
        private async void OnError(object sender)
        {
            var errorLog = sender as IErrorLog;
            if (errorLog == null)
            {
                throw new InvalidOperationException("Expected to have IErrorLog here");
            }
            switch (errorLog.LastError.Err)
            {
                case ErrorID.BP_TIMED_OUT:
                case ErrorID.BP_UNAVAILABLE_SN:
                case ErrorID.BP_NO_DISCOVER:
                case ErrorID.BP_TRANSFER_FAILED:
                case ErrorID.BP_BAD_READ:
                case ErrorID.BP_BAD_WRITE:
                    await DisplayConnectionError().ConfigureAwait(false);
                    break;
                default:
                    break;
            }
        }

        private void Router_LoadBPInfoChange(object sender)
        {
            var info = _bpSaveLoad.LoadedBPInfo;
            // Example: info with DisplayName "Lab1" gives the Name "Loaded data from Lab1", while
            // null info gives "Loaded Data".
            this.Name = info == null ? "Loaded Data" : "Loaded data from " + info.DisplayName;
            // RUN_LOADED is not CONNECTED, so the Status setter also clears IsConnected.
            this.Status = BeamPeekConnectionStatus.RUN_LOADED;
        }

        private async Task DisplayConnectionError()
        {
            var error = _errorLog.LastError;
            // A timeout also marks the link as lost. UpdateConnectedDevice keeps that state
            // instead of overwriting it with NOT_CONNECTED.
            if (error.Err == ErrorID.BP_TIMED_OUT)
            {
                this.Status = BeamPeekConnectionStatus.LOST_CONNECTION;
            }

            Action<IActionLightbox> setup = lightbox =>
            {
                // The dialog text is the logged error description followed by fixed
                // troubleshooting steps.
                lightbox.SetContent(error.Description + " \n• Check the cable to the BeamPeek device.\n• Try to reconnect by selecting the device in the Connect dropdown.\n• If still unable to connect, contact Product Support.");
                lightbox.Caption = "Device Connection Error";
                lightbox.AddAction(EvsaLix.UI.SPResource.Close, isCancelAction: false, isDefault: true);
            };

            // The dialog has only a Close action, and the completion callback does nothing.
            await this.LightboxLauncher.LaunchActionLightbox(setup, lightbox => { }, UserInputPriority.Medium).ConfigureAwait(false);
        }

        private void DeviceConnectionChanged(object sender)
        {
            var showConnection = sender as IBeamPeekConnector;
            if (showConnection == null)
            {
                throw new InvalidOperationException("Expected to have IBeamPeekConnector here");
            }
            // Uses the connector that raised the notification, not the stored field.
            UpdateConnectedDevice(showConnection);
        }

        /// <summary>
        /// Show the info of the current source
        /// </summary>
        public ReactiveCommand<Unit, Unit> ShowSourceInfoCommand { get; set; }

        /// <summary>
        /// Refresh All Cameras
        /// </summary>
        public ReactiveCommand<Unit, Unit> EnumerateDeviceCommand { get; }

        /// <summary>
        /// Connect to selected camera
        /// </summary>
        public ReactiveCommand<BeamPeekDeviceViewModel, BeamPeekDeviceViewModel> ConnectCommand { get; }

        /// <summary>
        /// Model name
        /// </summary>
        public string Name
        {
            get
            {
                // Never returns null, so bindings see an empty string until a name is set.
                return _name ?? string.Empty;
            }
            private set
            {
                UpdateProperty(ref _name, value);
            }
        }

        /// <summary>
        /// get/set if connected
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set { this.UpdateProperty(ref _isConnected, value); }
        }

        /// <summary>
        /// Are we enumerating now?
        /// </summary>
        public bool EnumeratingDevices
        {
            get { return _enumeratingDevices; }
            private set { this.UpdateProperty(ref _enumeratingDevices, value); }
        }

        public BeamPeekConnectionStatus Status
        {
            get { return _status; }
            private set
            {
                // The early return skips both the change notification and the IsConnected
                // recomputation when the status is unchanged.
                if (_status == value) return;
                this.UpdateProperty(ref _status, value);
                // Only CONNECTED yields true; LOST_CONNECTION, NOT_CONNECTED and RUN_LOADED all
                // make IsConnected false.
                this.IsConnected = Status == BeamPeekConnectionStatus.CONNECTED;
            }
        }

        public string AliasName
        {
            get { return _alias; }
            set
            {
                // Assigning the same text again does nothing, so AliasIsValid is not recomputed
                // needlessly.
                if (value == _alias) return;
                UpdateProperty(ref _alias, value);
                // Validity follows every real edit, so the Save action in the source-info dialog
                // enables or disables as the user types.
                this.AliasIsValid = IsAliasValid(value);
            }
        }

        public bool AliasIsValid
        {
            get { return _aliasIsValid;}
            set { this.UpdateProperty(ref _aliasIsValid, value); }
        }

        private async Task ShowSourceInfo()
        {
            // The dialog opens with the device's current ID. Save writes the edited AliasName back
            // to the device; Cancel leaves the device unchanged.
            this.AliasName = this._device.ID;

            Action<IActionLightbox> setup = lightbox =>
            {
                lightbox.SetContent(this, Source.Templates.UITemplates.DeviceSelection);
                lightbox.Caption = EvsaLix.UI.SPResource.SourceInfo;
                lightbox.AddAction(EvsaLix.UI.SPResource.Cancel, _ => { }, false, true);
                // Save is enabled only while AliasIsValid is true.
                lightbox.AddAction(EvsaLix.UI.SPResource.Save, _ => { this._device.ID = AliasName; },
                    this.WhenAnyValue<DeviceSelectionViewModel, bool>(x => x.AliasIsValid).Select(x => x), false, true);
            };

            await this.LightboxLauncher.LaunchActionLightbox(setup, null, UserInputPriority.Medium);
        }

        /// <summary>
        /// The sorted Devices for source selection
        /// </summary>
        public ReadOnlyObservableCollection<BeamPeekDeviceViewModel> AvailableDevices => _sortedDevices;

        public ReactiveCommand<Unit, Unit> EnumerateCamerasCommand { get; }

        private bool IsAliasValid(string value)
        {
            Regex reg = new Regex("^[a-zA-Z0-9]*$");

            // Accepts 1 to 20 ASCII letters or digits. Example: "Cam01" passes, "Cam 01" fails on
            // the space, and an empty or 21-character name fails on length.
            return !string.IsNullOrEmpty(value) && value.Length > 0 && value.Length <= 20 && reg.IsMatch(value);
        }

        private Task EnumerateDataSources(IBPEnumerator enumerator)
        {
            // A request made while enumeration is already running returns at once instead of
            // starting a parallel enumeration.
            if (EnumeratingDevices)
                return Task.CompletedTask;
            // Set before the worker starts, so the guard above sees it at once. The finally block
            // clears it even if Enumerate throws.
            EnumeratingDevices = true;
            return Task.Run(() =>
            {
                try
                {
                    // Runs on a thread-pool thread. The cache binding marshals the resulting
                    // changes back to the UI.
                    var devices = enumerator.Enumerate();
                    this.UpdateAvailableDataSources(devices, this._currentDevice);
                }
                finally
                {
                    EnumeratingDevices = false;
                }
            });
        }

        private async Task<BeamPeekDeviceViewModel> ToggleConnection(BeamPeekDeviceViewModel deviceViewModel)
        {
            // The indeterminate progress dialog is shown for the whole attempt and disposed when
            // the using block ends.
            using (var progress = UserInputProvider.MainDialogHost.NewProgressUpdater())
            {
                progress.Indeterminate = true;
                progress.Show();
                await Task.Run(() =>
                {
                    try
                    {
                        progress.ProgressMessage = SPResource.ConnectingToDevice;

                        // A false return from Connect dismisses the progress dialog at once. A
                        // thrown exception also dismisses it and is passed to the console handler
                        // instead of faulting the command.
                        if (!this._connector.Connect(deviceViewModel.DataSourceInfo))
                            progress.Dismiss();
                    }
                    catch (Exception e)
                    {
                        progress.Dismiss();
                        _consoleServiceExceptionHandler.HandleError(e, UserInputProvider, null);
                    }
                }).ConfigureAwait(false);
               
            }
            return deviceViewModel;
        }

        private void UpdateAvailableDataSources(IList<IBPInfo> devices, IBPInfo currentDevice)
        {
            // The first pass adds or replaces each found device by serial number. The second
            // removes cached entries whose DataSourceInfo is not in the new list.
            foreach (var dataSource in devices)
                this._devices.AddOrUpdate(this.CreateDeviceViewModel(dataSource, currentDevice));
            // Example: the cache holds A and B, and enumeration returns B and C. B is replaced, C
            // is added, then A is removed.
            foreach (var vm in this._devices.Items)
                if (!devices.Contains(vm.DataSourceInfo))
                    this._devices.Remove(vm);
        }

        private BeamPeekDeviceViewModel CreateDeviceViewModel(IBPInfo dataSource, IBPInfo connectedDevice)
        {
            var result = new BeamPeekDeviceViewModel(dataSource, this);
            // With no connected device, IsConnected keeps the value BeamPeekDeviceViewModel starts
            // with. Otherwise it is true only when the serial numbers match.
            if (connectedDevice != null)
                result.IsConnected = dataSource.SN == connectedDevice.SN;
            return result;
        }

        private void UpdateConnectedDevice(IBeamPeekConnector selectConnect)
        {
            if (selectConnect == null)
            {
                throw new InvalidOperationException("Expected to have IBeamPeekConnector here");
            }
            // A null ConnectedDevice means nothing is connected.
            this._currentDevice = selectConnect.ConnectedDevice;
            if (this._currentDevice != null)
            {
                var connectedDeviceViewModel = CreateDeviceViewModel(_currentDevice, _currentDevice);
                this._devices.AddOrUpdate(this.CreateDeviceViewModel(this._currentDevice, this._currentDevice));
                // Setting CONNECTED also sets IsConnected, which enables ShowSourceInfoCommand.
                this.Status = BeamPeekConnectionStatus.CONNECTED;
                this.AliasName = this._currentDevice.ID;
                this.Name = connectedDeviceViewModel.DeviceName;
            }
            else if (this.Status != BeamPeekConnectionStatus.LOST_CONNECTION)
            {
                // A LOST_CONNECTION set by a timeout is kept, so a later disconnect notification
                // does not hide that the link dropped.
                this.Status = BeamPeekConnectionStatus.NOT_CONNECTED;
            }
            // Raised on every call, whether or not a device is connected.
            this.NotifyOfPropertyChange(nameof(AvailableDevices));
        }
    }
}
