namespace Fenreria.UI.Client.ViewModels
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Text;
    using System.Threading.Tasks;
    using EvsaLix.UI;
    using EvsaLix.UI.Controllers;
    using EvsaLix.UI.Icons;
    using EvsaLix.UI.ViewModels;
    using EvsaLix.UI.UserInput;
    using ReactiveUI;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.DataSourceManager;
    using Fenreria.UI.Client.Controllers;

    /// <summary>
    /// A common view model for data sources that are selectable.
    /// </summary>
    public class DataSourceViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds our alert.
        /// </summary>
        private IDisposable _alert;

        /// <summary>
        /// Holds our availability checking notifier.
        /// </summary>
        private IDisposable _availabilityNotifier;

        /// <summary>
        /// Holds the capturing property.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _capturing;

        /// <summary>
        /// Holds whether or not we are checking to see when the data source is back online.
        /// </summary>
        private bool _checkForOnline;

        /// <summary>
        /// Holds the value for <see cref="EnableCommand"/>.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _enableCommand;

        /// <summary>
        /// Holds the value for <see cref="IsEnabled"/>.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isEnabled;

        /// <summary>
        /// Holds the value for <see cref="IsOnline"/>.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isOnline;

        /// <summary>
        /// Holds an observable for determining if something wants to instruct us to update details.
        /// </summary>
        private readonly BehaviorSubject<IDSInfo> _dsChangeObservable = new BehaviorSubject<IDSInfo>(null);

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceViewModel"/> class.
        /// </summary>
        /// <param name="dataSourceController">
        /// Our data source controller.
        /// </param>
        /// <param name="licensingController">
        /// Our licensing controller.
        /// </param>
        public DataSourceViewModel(IDataSourceController dataSourceController, ILicensingController licensingController)
        {
            this.DataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            this.Controller = licensingController ?? throw new ArgumentNullException(nameof(licensingController));
            this.EnableCommand = ReactiveCommand.CreateFromTask(async ds =>
            {
                await this.ToggleDataSource();
            }).DisposeWith(this);
            this.HookDataSource();
            this.CaptureCommand = ReactiveCommand.CreateFromTask(this.ToggleCapture, this.WhenAnyValue(x => x.IsEnabled)).DisposeWith(this);
        }

        #region Properties

        /// <summary>
        /// Gets the icon for this view model.
        /// </summary>
        public virtual IconDescriptor Icon => DataSourceIcons.Camera;

        /// <summary>
        /// Gets the licensing controller.
        /// </summary>
        protected ILicensingController Controller { get; }

        /// <summary>
        /// Gets the data source controller.
        /// </summary>
        protected IDataSourceController DataSourceController { get; }

        /// <summary>
        /// Gets the dsInfo instance that represents the data source this view model is attached to.
        /// </summary>
        public IDSInfo DataSourceInfo { get; private set; }

        /// <summary>
        /// Gets the name to display for this data source.
        /// </summary>
        public virtual string Name => this.DataSourceInfo == null ? string.Empty : this.DataSourceInfo.DisplayName(false);

        /// <summary>
        /// Gets a description of the data source, which includes various property details.
        /// </summary>
        public virtual string Description
        {
            get
            {
                if (this.DataSourceInfo == null)
                {
                    return null;
                }

                var builder = new StringBuilder();
                // Model number is always listed; serial number is added only when present. Each
                // goes on its own line.
                builder.AppendLine(string.Format(SPResource.ModelNumberFormatMessage, this.DataSourceInfo.ModelNumber));

                if (this.DataSourceInfo.SerialNumber != null)
                {
                    builder.AppendLine(string.Format(SPResource.SerialNumberFormatMessage, this.DataSourceInfo.SerialNumber));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not we are the current data source.
        /// </summary>
        public bool IsEnabled => this._isEnabled != null && this._isEnabled.Value;

        /// <summary>
        /// Gets a value indicating whether or not we are capturing.
        /// </summary>
        public bool IsCapturing => this._capturing.Value;

        /// <summary>
        /// Gets a value indicating whether or not our data source is online or not.
        /// </summary>
        public bool IsOnline => this._isOnline.Value;

        /// <summary>
        /// Gets the command used to enable / disable the data source.
        /// </summary>
        public ReactiveCommand<Unit, Unit> EnableCommand
        {
            get
            {
                return this._enableCommand;
            }

            private set
            {
                this.UpdateProperty(ref this._enableCommand, value);
            }
        }

        /// <summary>
        /// Gets the command that starts or stops capturing on the connected data source.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CaptureCommand { get; }

        /// <summary>
        /// Gets or sets an observable that fires when the data source becomes enabled.
        /// </summary>
        public IObservable<Unit> Connected { get; set; }

        /// <summary>
        /// Gets or sets an observable that fires when the data source becomes disabled.
        /// </summary>
        public IObservable<Unit> Disconnected { get; set; }
        #endregion

        /// <summary>
        /// Instructs the view model to switch to this data source.
        /// </summary>
        /// <param name="dsInfo">
        /// The data source to operate against.
        /// </param>
        public virtual void SetDataSource(IDSInfo dsInfo)
        {
            this.DataSourceInfo = dsInfo;
            // The alert belongs to the previous data source; dropping it stops a stale offline
            // notice from staying on screen for a device no longer shown.
            this._alert?.Dispose();

            // Pushing the new info makes _isEnabled re-evaluate against the controller, so a view
            // model pointed at the already-connected device shows as enabled at once.
            this._dsChangeObservable.OnNext(dsInfo);
            this.NotifyOfPropertyChanges();
            if (this.IsEnabled)
            {
                this.AttachOfflineHandler();
            }
        }

        /// <summary>
        /// Runs just after we get connected to the data source.
        /// </summary>
        protected virtual void AfterConnected()
        {
            this.NotifyOfPropertyChanges();
            this.AttachOfflineHandler();
        }

        /// <summary>
        /// Runs just after we get disconnected from the data source.
        /// </summary>
        protected virtual void AfterDisconnected()
        {
            // Once disconnected, online changes no longer concern this device, so watching stops
            // and the pending offline state is reset.
            this._availabilityNotifier?.Dispose();
            this._checkForOnline = false;
            this.NotifyOfPropertyChanges();
        }

        /// <summary>
        /// Runs after we start capturing.
        /// </summary>
        protected virtual void AfterStartingCapture()
        {
        }

        /// <summary>
        /// Runs just after we stop capturing.
        /// </summary>
        protected virtual void AfterStoppingCapture()
        {
        }

        /// <summary>
        /// Runs just before we connect.
        /// </summary>
        protected virtual void BeforeConnecting()
        {
        }

        /// <summary>
        /// Runs just before we disconnect.
        /// </summary>
        protected virtual void BeforeDisconnecting()
        {
            // Stops monitoring before the switch so the online flag dropping during the disconnect
            // does not raise an offline alert.
            this._availabilityNotifier?.Dispose();
            this._checkForOnline = false;
            this._alert?.Dispose();
        }

        /// <summary>
        /// Runs before we start capturing.
        /// </summary>
        protected virtual void BeforeStartingCapture()
        {
        }

        /// <summary>
        /// Runs before we stop capturing.
        /// </summary>
        protected virtual void BeforeStoppingCapture()
        {
        }

        /// <summary>
        /// Enables or Disables the data source, whichever the user chooses.
        /// </summary>
        /// <returns>
        /// A task that represents when this method could potentially finish.
        /// </returns>
        protected virtual Task ToggleDataSource()
        {
            // Runs off the caller's thread so the command does not block the UI while the
            // controller connects or disconnects.
            return Task.Run(async () =>
            {
                if (this.DataSourceInfo == null)
                {
                    return;
                }

                using (var progress = this.UserInputProvider.MainDialogHost.NewProgressUpdater())
                {
                    progress.Indeterminate = true;

                    // Equals here is reference or type-defined equality, unlike the serial/model
                    // comparison used elsewhere; the controller's current source decides whether
                    // this toggles off or on.
                    if (Equals(this.DataSourceController.CurrentDataSource, this.DataSourceInfo))
                    {
                        progress.ProgressMessage = string.Format(SPResource.DisconnectingFromFormatMessage, this.Name);
                        progress.Show();

                        await this.Disconnect();

                        // Success is judged from IsEnabled after the call because Connect and
                        // Disconnect swallow their own failures and show a message box instead.
                        if (!this.IsEnabled)
                        {
                            this.UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(string.Format(SPResource.DisconnectedFromFormatMessage, this.Name)));
                        }
                    }
                    else
                    {
                        progress.ProgressMessage = string.Format(SPResource.ConnectingToFormatMessage, this.Name);
                        progress.Show();

                        await this.Connect();

                        if (this.IsEnabled)
                        {
                            this.UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(string.Format(SPResource.ConnectedToFormatMessage, this.Name)));
                        }
                    }
                }

                // Raised after the progress dialog closes so the view picks up the final state
                // whichever branch ran.
                this.NotifyOfPropertyChange(nameof(this.IsEnabled));
                this.NotifyOfPropertyChange(nameof(this.IsOnline));
                this.NotifyOfPropertyChange(nameof(this.IsCapturing));
            });
        }

        /// <summary>
        /// Starts capturing when stopped, else stops; the after hooks follow from <see cref="IsCapturing"/>.
        /// </summary>
        /// <returns>
        /// A task that represents when this method could potentially finish.
        /// </returns>
        private Task ToggleCapture()
        {
            return Task.Run(() =>
            {
                if (this.IsCapturing)
                {
                    this.BeforeStoppingCapture();
                    this.DataSourceController.DisableCapture();
                }
                else
                {
                    this.BeforeStartingCapture();
                    this.DataSourceController.EnableCapture();
                }
            });
        }

        /// <summary>
        /// Attaches our offline handler to gain a notification when the data source goes online / offline.
        /// </summary>
        private void AttachOfflineHandler()
        {
            // Each attach replaces the earlier subscription so transitions are not reported twice.
            this._availabilityNotifier?.Dispose();
            // Skip(1) drops the value WhenAnyValue emits on subscribe, so only real online/offline
            // transitions raise notices. _checkForOnline makes the pair alternate: one offline
            // alert, then one restored message, with repeated values of the same state ignored.
            this._availabilityNotifier = this.WhenAnyValue(x => x.IsOnline).Skip(1).Subscribe(online =>
            {
                if (online && this._checkForOnline)
                {
                    this._checkForOnline = false;

                    this._alert?.Dispose();
                    this._alert = null;

                    this.UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(string.Format(SPResource.ConnectionRestoredFormatMessage, this.Name)));
                }
                else if (!online && !this._checkForOnline)
                {
                    this._checkForOnline = true;

                    this._alert = this.UserInputProvider.MainDialogHost.AlertBar.ShowAlert(AlertMessage.Create(string.Format(SPResource.ConnectionOfflineMessageFormat, this.Name), AlertSeverity.Error), UserInputPriority.Medium);
                }
            }).DisposeWith(this);
        }

        /// <summary>
        /// Makes the connection to the current data source.
        /// </summary>
        /// <returns>
        /// A task that represents when this method could potentially finish.
        /// </returns>
        private async Task Connect()
        {
            try
            {
                await Task.Run(() => this.DataSourceController.ConnectToDataSource(this.DataSourceInfo));
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex, "Failed to enable data source {@DataSource}", this.DataSourceInfo);
                this.UserInputProvider.MainDialogHost.MessageBox.Show(SPResource.DataSourceEnableErrorMessage);
            }
        }

        /// <summary>
        /// Determines whether or not the data sources are the same.
        /// </summary>
        /// <param name="a">
        /// The first data source.
        /// </param>
        /// <param name="b">
        /// The second data source.
        /// </param>
        /// <returns>
        /// True if the data sources are the same, false otherwise.
        /// </returns>
        private bool DataSourcesAreTheSame(IDSInfo a, IDSInfo b)
        {
            // A null on either side is never the same source, so an unset view model never matches
            // the current device.
            if (a == null || b == null)
            {
                return false;
            }

            return Equals(a.SerialNumber, b.SerialNumber) && Equals(a.ModelNumber, b.ModelNumber);
        }

        /// <summary>
        /// Breaks the connection to the current data source.
        /// </summary>
        /// <returns>
        /// A task that represents when this method could potentially finish.
        /// </returns>
        private async Task Disconnect()
        {
            try
            {
                // Capture is stopped first when active, so disconnecting never happens while the
                // source is still capturing.
                if (this.DataSourceController.CurrentDataSourceStatus == DataSourceStatus.Capture)
                {
                    await Task.Run(() => this.DataSourceController.DisableCapture());
                }

                // Connecting to null is how the controller is told to drop the current source.
                await Task.Run(() => this.DataSourceController.ConnectToDataSource(null));
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex, "Failed to disable data source {@DataSource}", this.DataSourceInfo);
                this.UserInputProvider.MainDialogHost.MessageBox.Show(SPResource.DataSourceDisableErrorMessage);
            }
        }

        /// <summary>
        /// Hooks data sources.
        /// </summary>
        private void HookDataSource()
        {
            // StartWith replays the current status so IsCapturing is correct before the first
            // status change arrives; the initial value passed to ToProperty covers the moment
            // before that replay is observed.
            this._capturing = this.DataSourceController.CurrentDataSourceStatusChange.StartWith(new[] { this.DataSourceController.CurrentDataSourceStatus }).Select(s => s == DataSourceStatus.Capture).ToProperty(this, x => x.IsCapturing, initialValue: this.DataSourceController.CurrentDataSourceStatus == DataSourceStatus.Capture).DisposeWith(this);
            this.WhenAnyValue(x => x.IsCapturing).Where(c => c).Subscribe(_ => this.AfterStartingCapture()).DisposeWith(this);
            this.WhenAnyValue(x => x.IsCapturing).Where(c => !c).Subscribe(_ => this.AfterStoppingCapture()).DisposeWith(this);
            // These are bound to IsEnabled, so Connected fires for the initial value only if it is
            // true, and Disconnected fires once at construction because IsEnabled starts false.
            this.Disconnected = this.WhenAnyValue(x => x.IsEnabled).Where(v => !v).Select(_ => Unit.Default);
            this.Connected = this.WhenAnyValue(x => x.IsEnabled).Where(v => v).Select(_ => Unit.Default);
            // Selecting fires before the switch; these compare by serial and model number, so a
            // different IDSInfo instance for the same device still counts as this one. Only a real
            // change of state runs a hook: connecting when not yet enabled, disconnecting when
            // currently enabled.
            this.DataSourceController.DataSourceSelecting.Where(ds => this.DataSourcesAreTheSame(ds, this.DataSourceInfo) && !this.IsEnabled).Subscribe(_ => this.BeforeConnecting()).DisposeWith(this);
            this.DataSourceController.DataSourceSelecting.Where(ds => !this.DataSourcesAreTheSame(ds, this.DataSourceInfo) && this.IsEnabled).Subscribe(_ => this.BeforeDisconnecting()).DisposeWith(this);

            // IsEnabled is recomputed from the controller on every selection and on every
            // SetDataSource push, not taken from the event payload; a failed selection forces it
            // to false. The subject starts with null, so the first value is computed at
            // construction, when DataSourceInfo is still null and the result is false.
            this._isEnabled = Observable.Merge(this.DataSourceController.DataSourceSelected.Merge(this._dsChangeObservable).Select(_ => this.IsThisDataSourceEnabled()), this.DataSourceController.DataSourceSelectionFail.Select(_ => false)).ToProperty(this, x => x.IsEnabled).DisposeWith(this);
            this._isOnline = this.DataSourceController.CurrentDataSourceOnlineChange.ToProperty(this, x => x.IsOnline, initialValue: this.DataSourceController.CurrentDataSourceOnline).DisposeWith(this);

            // Subscribed after _isEnabled exists; subscribing earlier would read IsEnabled while
            // its helper is null, which the property guards by reporting false.
            this.Disconnected.Subscribe(_ =>
            {
                this.AfterDisconnected();
            }).DisposeWith(this);

            this.Connected.Subscribe(_ =>
            {
                try
                {
                    this.AfterConnected();
                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException is logged here; any other exception from
                    // AfterConnected propagates into the subscription. Name and Description are
                    // refreshed either way.
                    this.Logger.Error(ex, "Failed to determine if license is valid for data source {@DataSource}", this.DataSourceInfo);
                }
                finally
                {
                    this.NotifyOfPropertyChange(nameof(this.Name));
                    this.NotifyOfPropertyChange(nameof(this.Description));
                }
            }).DisposeWith(this);
        }

        /// <summary>
        /// Determines whether or not this is instance of a data source.
        /// </summary>
        /// <returns>
        /// Whether or not this data source is enabled.
        /// </returns>
        private bool IsThisDataSourceEnabled()
        {
            if (this.DataSourceInfo == null)
            {
                return false;
            }

            // Matching identity is not enough; the source also counts as enabled only when the
            // controller has a raw data trunk, i.e. the connection actually produced one.
            return this.DataSourcesAreTheSame(this.DataSourceInfo, this.DataSourceController.CurrentDataSource) && this.DataSourceController.RawDataSourceTrunk != null;
        }

        /// <summary>
        /// Notifies the view of some potentially changed properties.
        /// </summary>
        private void NotifyOfPropertyChanges()
        {
            this.NotifyOfPropertyChange(nameof(this.Name));
            this.NotifyOfPropertyChange(nameof(this.IsEnabled));
            this.NotifyOfPropertyChange(nameof(IsCapturing));
        }
    }
}
