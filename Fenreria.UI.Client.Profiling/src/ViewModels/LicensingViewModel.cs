/*
 * Drives a licensing view. It validates a typed license key, enables activation only while the key
 * has no errors, and runs activation on a background thread, showing an error box if it fails.
 * Visibility follows the controller's LicenseChange stream: when the product is unlicensed, the
 * view becomes visible and the license lightbox opens with this object as its content. The serial
 * number follows the selected data source and can be copied to the clipboard.
 */
using EvsaLix.UI;
using EvsaLix.UI.Controllers;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Fenreria.Interfaces.DataSource;
using ReactiveUI;
using System.Linq;
using System;
using EvsaLix.UI.ViewModels;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.Controllers;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;

namespace Fenreria.UI.Client.ViewModels
{
    public class LicensingViewModel : ViewModelBase, IVisibleAware
    {
        private readonly ObservableAsPropertyHelper<bool> _isLicenseKeyValid;
        private readonly ILicensingController _licensingController;
        private readonly IUserInputProvider _userInputProvider;
        private string _licenseKey;

        private readonly ObservableAsPropertyHelper<string> _serialNumber;
        private bool _isVisible;


        public LicensingViewModel(ILicensingController licensingController, IUserInputProvider userInputProvider, IDataSourceController dataSourceController)
        {
            _licensingController = licensingController;
            _userInputProvider = userInputProvider;

            // WhenAnyValue emits the current key and then every change. Each emission revalidates
            // LicenseKey, which feeds the ErrorsChanged stream below.
            var ignore0 = this
                .WhenAnyValue(x => x.LicenseKey)
                .Do(k => ValidateProperty(nameof(LicenseKey)))
                .Subscribe();

            // Validity is recomputed only on ErrorsChanged events for LicenseKey. It is true when
            // GetErrors reports nothing.
            var isLicenseKeyValid = Observable.FromEventPattern<EventHandler<System.ComponentModel.DataErrorsChangedEventArgs>, System.ComponentModel.DataErrorsChangedEventArgs>(
                        h => ErrorsChanged += h,
                        h => ErrorsChanged -= h)
                    .Where(args => args.EventArgs.PropertyName == nameof(LicenseKey))
                    .Select(args => GetErrors(nameof(LicenseKey)).IsEmpty());

            // StartWith(false) keeps IsLicenseKeyValid false until the first ErrorsChanged event
            // for the key.
            _isLicenseKeyValid = isLicenseKeyValid
                .StartWith(false)
                .ToProperty(this, x => x.IsLicenseKeyValid);

            ActivateCommand = ReactiveCommand.CreateFromTask(async ct => await Activate(), isLicenseKeyValid);


            // Seeding with CurrentDataSource gives SerialNumber a value before any selection
            // event. A null data source yields a null serial.
            _serialNumber = dataSourceController.DataSourceSelected.StartWith(dataSourceController.CurrentDataSource)
                .Select(ds => ds?.SerialNumber)
                .ToProperty(this, x => x.SerialNumber);

            CopySerialToClipboardCommand = ReactiveCommand.Create<string>(
            s =>
            {
                // The command parameter is ignored. An empty string is copied when there is no
                // serial.
                System.Windows.Clipboard.SetText(SerialNumber ?? string.Empty);
            });

            LicenseCommand = ReactiveCommand.CreateFromTask(async ct => await ShowLicenseDialog());

            // Exceptions thrown by Activate surface on ThrownExceptions and are logged here.
            var ignore1 = Observable.Merge(ActivateCommand.ThrownExceptions)
                .LogException()
                .Subscribe();

            // IsLicensed returns a nullable result. A null result gives !null = null, and ?? false
            // turns that into false, so the view stays hidden.
            var ignore2 = licensingController.LicenseChange
                .Select(_ => (!licensingController.IsLicensed()) ?? false)
                .Subscribe(unlicensed => 
                { 
                    IsVisible = unlicensed; 
                    if (IsVisible) 
                    { 
                        // The dialog is started without awaiting, so the subscription callback
                        // returns at once.
                        ShowLicenseDialog().Forget(); 
                    }
                });
        }

        private async Task Activate()
        {
            // License runs on the thread pool, keeping the calling thread free while the key is
            // checked.
            var licenseResult = await Task.Run(() =>
            {
                return _licensingController.License(LicenseKey);
            });

            // The controller's failure message is inserted into the localized format string.
            if (!licenseResult.Successful)
            {
                ((Task)_userInputProvider.MainDialogHost.MessageBox.ShowAsync(
                                        string.Format(SPResource.CameraActivationFailureFormat, licenseResult.Message),
                                        string.Empty,
                                        MessageBoxChoices.OK,
                                        MessageBoxIcon.Error)).Forget();
            }

        }

        public ReactiveCommand<Unit, Unit> LicenseCommand { get; }

        private readonly ObservableAsPropertyHelper<bool> _isUnlicensed;

        /// <summary>
        /// Falls back to IsVisible whenever _isUnlicensed is null.
        /// </summary>
        public bool IsUnlicensed { get => _isUnlicensed?.Value ?? IsVisible; }

        public ReactiveCommand<Unit, Unit> ActivateCommand { get; }

        public ReactiveCommand<string, Unit> CopySerialToClipboardCommand { get; }

        public string LicenseKey
        {
            set => UpdateProperty(ref _licenseKey, value);
            get => _licenseKey;
        }

        public string SerialNumber
        {
            get => _serialNumber.Value;
        }

        public bool IsLicenseKeyValid
        {
            get => _isLicenseKeyValid.Value;
        }

        public bool IsVisible
        {
            set => UpdateProperty(ref _isVisible, value);
            get => _isVisible;
        }

        /// <summary>
        /// Emits the current IsVisible and then each change.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        private async Task ShowLicenseDialog()
        {
            await _userInputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(
                lb =>
                {
                    lb.Caption = SPResource.CameraLicense;
                    // The lightbox shows this view model through the Licensing template. Its
                    // Activate action is bound to ActivateCommand, so the button is enabled only
                    // while the key is valid.
                    lb.SetContent(this, ClientProfilingUITemplates.Licensing);
                    lb.AddAction(SPResource.Activate, ActivateCommand);
                    return Task.CompletedTask;
                })
                .ConfigureAwait(false);
        }
    }
}
