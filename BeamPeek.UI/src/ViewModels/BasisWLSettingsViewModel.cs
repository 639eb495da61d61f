/*
 * Binds the beam-width basis and wavelength settings to the UI and keeps them in step with five
 * services: error log, basis config, wavelength config, device connector and save/load. The
 * constructor registers a router with each service, attaches handlers and calls EventRefresh so
 * the handlers first run with the current state; any failed registration throws. User edits in the
 * Wavelength and BasisSelected setters update the local field at once and push the value to the
 * service on a thread-pool task. Service changes come back through the handlers, which write the
 * fields and raise change notifications. Crossing between the 420–720 and 1000–1100 wavelength
 * ranges opens a lightbox, and an out-of-range error restores the displayed wavelength and shows
 * an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Threading.Tasks;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Common.Routers;
using BeamPeekCommon.Routers;
using EvsaLix.Results;
using EvsaLix.UI;
using EvsaLix.UI.BeamDisplay;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using BeamPeek.UI.Properties;
using System.Reactive.Concurrency;
using static BeamPeek.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.UI.ViewModels
{
    public class BasisWLSettingsViewModel : ViewModelBase
    {
        private readonly IErrorLog _err;

        private IBeamwidthBasisConfig _basisConfig;

        private IWavelengthConfig _wavelengthConfig;

        private OptionDescriptor<BeamWidthBasisType> _basisSelected;

        private int _wavelength;

        private IBeamPeekConnector _bpConnector;

        private bool _isConnectedOrFileIsLoad;

        private bool _wavelengthEnabled;

        private bool _beamWidthBasisEnabled;

        public IBeamPeekSaveLoad _bpSaveLoad;

        /// <summary>
        /// Wavelength before the latest user edit. A value of 0 means there has been no edit since
        /// start-up or since the connected device changed, and it suppresses the range-change
        /// warning.
        /// </summary>
        private int _lastWavelength;

        /// <summary>
        /// Built once per instance; the ranges it lists are the same ones that
        /// HandleRangeChangeLightBox checks.
        /// </summary>
        private readonly string INVALID_WAVELENGTH = "Invalid wavelength. Please enter a wavlength in the ranges of " +
            String.Format("{0} - {1} and {2} - {3}", 420, 720, 1000, 1100);

        public BasisWLSettingsViewModel(IBeamPeekConnector bpConnector,
            IWavelengthConfig wavelengthConfig,
            IBeamwidthBasisConfig basisConfig,
            IErrorLog errorLog,
            IBeamPeekSaveLoad bpSaveLoad)
        {
            _wavelengthConfig = wavelengthConfig ?? throw new ArgumentNullException(nameof(wavelengthConfig));
            _basisConfig = basisConfig ?? throw new ArgumentNullException(nameof(basisConfig));
            _bpConnector = bpConnector ?? throw new ArgumentNullException(nameof(bpConnector));
            _bpSaveLoad = bpSaveLoad ?? throw new ArgumentNullException(nameof(bpSaveLoad));
            _err = errorLog ?? throw new ArgumentNullException(nameof(errorLog));

            var errChanger = new ErrorRouter();
            if (!((ISupportServerChange)_err).AddCallback(errChanger))
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel unable to add callback to IErrorLog");
            }
            errChanger.ErrorOccurrance += OnErrorOccured;

            // Options must exist before the basis router is refreshed, because
            // BeamwidthBasisChangeHandler looks up the selected option in BasisOptions during that
            // refresh.
            BasisOptionsSetup();
            var basisChanger = new BeamwidthBasisRouter();
            if (!((ISupportServerChange)basisConfig).AddCallback(basisChanger))
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel unable to add callback to IBeamwidthBasisConfig");
            }
            basisChanger.BeamwidthBasisChange += BeamwidthBasisChangeHandler;
            basisChanger.ConfigurationAvailableChange += BasisRouter_ConfigurationAvailableChange;
            ((ISupportServerChange)basisConfig).EventRefresh(basisChanger);

            var wavelengthChanger = new WavelengthRouter();
            if (!((ISupportServerChange)_wavelengthConfig).AddCallback(wavelengthChanger))
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel unable to add callback to IWavelengthConfig");
            }
            wavelengthChanger.WavelengthChange += WavelengthChangeHandler;
            wavelengthChanger.ConfigurationAvailableChange += WavelengthRouter_ConfigurationAvailableChange;
            ((ISupportServerChange)_wavelengthConfig).EventRefresh(wavelengthChanger);

            var deviceChanger = new ConnectedDeviceChangeRouter();
            deviceChanger.ConnectedDeviceChanged += ConnectedDeviceChangedHandler;
            if (!((ISupportServerChange)bpConnector).AddCallback(deviceChanger))
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel unable to add callback to IBeamPeekConnector");
            }
            ((ISupportServerChange)bpConnector).EventRefresh(deviceChanger);

            var bpSaveLoadChanger = new SaveLoadRouter();
            bpSaveLoadChanger.SaveLoadStatusChange += OnSaveLoadStatusChange;
            if (!((ISupportServerChange)_bpSaveLoad).AddCallback(bpSaveLoadChanger))
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel can't add callback to IBeamPeekSaveLoad");
            }
            ((ISupportServerChange)_bpSaveLoad).EventRefresh(bpSaveLoadChanger);

            this.WhenAnyValue(x => x.Wavelength).DebounceUserInput();
        }

        /// <summary>
        /// Only the Loaded status sets the flag to true; every other status leaves it as it is.
        /// </summary>
        private void OnSaveLoadStatusChange(object sender)
        {
            var bpsaveload = sender as IBeamPeekSaveLoad;
            if (bpsaveload == null)
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel did not get correct sender of type IBeamPeekSaveLoad");
            }

            if (bpsaveload.Status == Interfaces.BeamPeek.BPSaveLoadStatus.Loaded)
            {
                IsConnectedOrFileIsLoaded = true;
            }
        }

        private void OnErrorOccured(object sender)
        {
            var err = sender as IErrorLog;
            if (err == null)
            {
                throw new InvalidOperationException("BasisWLSettingsViewModel did not get correct sender of type IErrorLog");
            }
            // On an out-of-range error the field is set back to the service's current wavelength
            // without going through the Wavelength setter, so nothing is sent back to the service.
            if (err.LastError.Err == ErrorID.OutOfRangeWavelength)
            {
                UpdateProperty(ref _wavelength, _wavelengthConfig.Wavelength);
                // The alert is shown on a pool thread, held for about two seconds and then
                // disposed; the caller does not wait for it, and no alert is shown when
                // UserInputProvider is null.
                Task.Run(() =>
                {
                    using (UserInputProvider?.MainDialogHost.AlertBar.ShowAlert(AlertMessage.Create(INVALID_WAVELENGTH, AlertSeverity.Warning), UserInputPriority.Business))
                    {
                        Task.Delay(2000).Wait();
                    }
                }).Forget();
            }
        }

        private void WavelengthRouter_ConfigurationAvailableChange(object sender)
        {
            var router = sender as IWavelengthConfig;
            if (router == null)
            {
                throw new InvalidOperationException("Incorrect sender, expected sender to be type IWavelengthConfig");
            }
            // While this is false the Wavelength setter ignores input.
            WavelengthEnabled = router.ConfigurationIsAvailable;
        }

        private void BasisRouter_ConfigurationAvailableChange(object sender)
        {
            var router = sender as IBeamwidthBasisConfig;
            if (router == null)
            {
                throw new InvalidOperationException("Incorrect sender, expected sender to be type IBeamwidthBasisConfig");
            }
            // While this is false the BasisSelected setter ignores input.
            BeamWidthBasisEnabled = router.ConfigurationIsAvailable;
        }

        public bool BeamWidthBasisEnabled
        {
            get { return _beamWidthBasisEnabled; }
            private set { UpdateProperty(ref _beamWidthBasisEnabled, value); }
        }

        public bool WavelengthEnabled
        {
            get { return _wavelengthEnabled; }
            private set { UpdateProperty(ref _wavelengthEnabled, value); }
        }

        private void BeamwidthBasisChangeHandler(object sender)
        {
            var router = sender as IBeamwidthBasisConfig;
            if (router == null)
            {
                throw new InvalidOperationException("Incorrect sender, expected sender to by type IBeamwidthBasisConfig");
            }
            // Finds the option that matches the service's current basis, or null if there is none.
            // It goes through the setter, so it has no effect while the basis is disabled or
            // unchanged, and otherwise the value is also written back to the service.
            BasisSelected = BasisOptions.FirstOrDefault(x => x.Option == _basisConfig.BeamwidthBasis);
        }

        private void ConnectedDeviceChangedHandler(object sender)
        {
            var router = sender as IBeamPeekConnector;
            if (router == null)
            {
                throw new InvalidOperationException("Incorrect sender, expected sender to be type IBeamPeekConnector");
            }
            // Reset to 0 so that the first wavelength report after a device change does not raise
            // the range-change lightbox.
            _lastWavelength = default;
            IsConnectedOrFileIsLoaded = _bpConnector.ConnectedDevice != null;
        }

        private void WavelengthChangeHandler(object sender)
        {
            var router = sender as IWavelengthConfig;
            if (router == null)
            {
                throw new InvalidOperationException("Incorrect sender, expected sender to be type IWavelengthConfig");
            }

            // The field is written directly, not through the setter, so the service's value is not
            // sent back to it. Example: the user changes 650 to 1064, and the setter stores 650 as
            // last; when the service reports 1064, HandleRangeChangeLightBox(650, 1064) finds 1064
            // inside 1000–1100 and 650 outside it, so it shows the NIR message.
            var last = _lastWavelength;
            _wavelength = router.Wavelength;
            this.NotifyOfPropertyChange(nameof(Wavelength));
            HandleRangeChangeLightBox(last, router.Wavelength);
        }

        /// <summary>
        /// Warn a user if switching a range assoicated, VIS <=> NIR
        /// </summary>
        /// <param name="curValue">The last selected wavelength value</param>
        /// <param name="newValue">The new selected wavelength value</param>
        public async void HandleRangeChangeLightBox(int curValue, int newValue)
        {
            string msg = string.Empty;

            // check for user is in the BackGround App mode, (initialize viewmodel wavelength value to zero,
            //      to avoid the warning anytime app restarts.
            if (curValue == 0)
            {
                return;
            }

            if (_bpSaveLoad.Status == Interfaces.BeamPeek.BPSaveLoadStatus.Loading)
            {
                return;
            }

            // A message appears only when the new value enters a range the old value was outside.
            // New values outside both ranges, or moves within one range (for example 500 to 700),
            // leave msg empty.
            if (newValue <= 720 && newValue >= 420) //if the newValue has changed to a range 420-720
            {
                if (curValue > 720 || curValue < 420)
                {
                    msg = String.Format("Changing wavelength to {0} nm. ", newValue) + Resources.VISChange;
                }
            }
            else if (newValue <= 1100 && newValue >= 1000)//if the newValue has changed to a range 1000-1100
            {
                if (curValue > 1100 || curValue < 1000)
                {
                    msg = String.Format("Changing wavelength to {0} nm. ", newValue) + Resources.NIRChange;
                }
            }
            if (msg != string.Empty)
            {
                await DisplayWaveLengthRangeLightBox("Action Required, Wavelength Range Change", msg);
            }
        }

        /// <summary>
        /// Shows a single close action and returns true once the lightbox call has completed.
        /// </summary>
        private async Task<bool> DisplayWaveLengthRangeLightBox(string title, string msg)
        {
            await LightboxLauncher.LaunchActionLightbox(lightbox =>
            {
                lightbox.SetContent(msg);
                lightbox.Caption = title;
                lightbox.AddAction(SPResource.Close, true, true);
            }, lightbox => { }, UserInputPriority.Business).ConfigureAwait(false);

            return true;
        }

        // Wavlengths which are valid: range1 is (420-720), range2 is (1000-1100)
        public int Wavelength
        {
            get
            {
                return _wavelength;
            }
            set
            {
                // Unchanged values are ignored, and so is any edit made while wavelength
                // configuration is unavailable.
                if (_wavelength == value || !_wavelengthEnabled)
                {
                    return;
                }
                // Records the previous value so that WavelengthChangeHandler can compare it
                // against the value the service reports back.
                _lastWavelength = _wavelength;
                UpdateProperty(ref _wavelength, value);
                Task.Run(() => _wavelengthConfig.Wavelength = value).Forget(); // async since server responds in 25ms - and switching to peak to peak algo takes 110ms
            }
        }

        public bool IsConnectedOrFileIsLoaded
        {
            get { return _isConnectedOrFileIsLoad; }
            set
            {
                if (_isConnectedOrFileIsLoad == value)
                {
                    return;
                }
                UpdateProperty(ref _isConnectedOrFileIsLoad, value);
            }
        }

        public List<OptionDescriptor<BeamWidthBasisType>> BasisOptions { get; private set; }

        public OptionDescriptor<BeamWidthBasisType> BasisSelected
        {
            get { return _basisSelected; }
            set
            {
                // A new selection is accepted only while the basis is enabled; it is stored
                // locally and then written to the service asynchronously.
                if (value != _basisSelected && _beamWidthBasisEnabled)
                {
                    UpdateProperty(ref _basisSelected, value);
                    Task.Run(() => _basisConfig.BeamwidthBasis = value.Option).Forget();
                }
            }
        }

        private void BasisOptionsSetup()
        {
            BasisOptions = new List<OptionDescriptor<BeamWidthBasisType>>();
            // Option order follows the service's list. Any basis type without a label here throws
            // NotImplementedException, which makes construction fail.
            foreach (BeamWidthBasisType type in _basisConfig.AvailableBeamWidthBasis)
            {
                switch (type)
                {
                    case BeamWidthBasisType.D4Sigma:
                        BasisOptions.Add(new OptionDescriptor<BeamWidthBasisType>(type, Resources.D4Sigma));
                        break;
                    case BeamWidthBasisType.PercentOfPeak:
                        BasisOptions.Add(new OptionDescriptor<BeamWidthBasisType>(type, Resources.PercentPeak));
                        break;
                    case BeamWidthBasisType.SmallestSlit:
                        BasisOptions.Add(new OptionDescriptor<BeamWidthBasisType>(type, Resources.EPSA));
                        break;
                    default:
                        throw new NotImplementedException("This BeamWidth type is not supported");
                }
            }
            // Sets the field directly, so no value is sent to the service and no change
            // notification is raised.
            _basisSelected = BasisOptions.FirstOrDefault(x => x.Option == _basisConfig.BeamwidthBasis);
        }
    }
}
