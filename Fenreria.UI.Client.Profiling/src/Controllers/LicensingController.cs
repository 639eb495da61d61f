/*
 * Decides and applies licensing for the currently selected data source. IsLicensed asks the raw
 * data source trunk's license interface. License checks an 8-character key against the device's
 * model and serial numbers, then licenses either a demo period or the full key through the trunk's
 * license-key interface. LicenseChange fires when a data source is selected and after each
 * successful license, so listeners can ask IsLicensed again. License and ValidateLicenseKey need a
 * trunk offering both interfaces, or GetLicenseInterfaces throws.
 */
using EvsaLix.Application;
using EvsaLix.Extensions;
using EvsaLix.UI.Controllers;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Controllers
{
    public class LicensingController : DisposableBase, ILicensingController
    {
        private readonly IApplicationInfo _applicationInfo;
        private const string SALT = "SALT_PLACEHOLDER";
        private readonly IDataSourceController _dataSourceController;
        private readonly Subject<Unit> _licenseChangeSubject = new Subject<Unit>();

        public LicensingController(IDataSourceController dataSourceController, IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            _dataSourceController.DataSourceSelected
                .Subscribe(_ => _licenseChangeSubject.OnNext(Unit.Default))
                .DisposeWith(this);

            // The subject is disposed along with the controller, which completes nothing but ends
            // further notifications.
            AddDisposable(_licenseChangeSubject);
        }

        public IObservable<Unit> LicenseChange => _licenseChangeSubject;

        /// <summary>
        /// Three-state result: null while no data source or trunk is selected, true when the trunk
        /// offers no license interface, otherwise that interface's answer for this application
        /// type.
        /// </summary>
        public bool? IsLicensed()
        {
            if (_dataSourceController.CurrentDataSource == null || _dataSourceController.RawDataSourceTrunk == null)
            {
                return null;
            }

            if (!_dataSourceController.RawDataSourceTrunk.TryGetInterface(RawDataSourceInterfaces.RawDataSourceLicense.ToString(), out IRawDataSourceLicense license))
            {
                return true;
            }

            return license.IsLicensed(_applicationInfo.ApplicationType);
        }

        /// <summary>
        /// A validation message means failure. A demo expiration date is licensed by date.
        /// Otherwise the key itself is licensed. Listeners are notified only when licensing
        /// succeeds.
        /// </summary>
        public LicenseResult License(string licenseKey)
        {
            var (rawDataSource, licenseChecker) = GetLicenseInterfaces();
            var licenseError = ValidateLicenseKey(licenseKey, _applicationInfo.ApplicationType, rawDataSource);

            if (licenseError.Item1 != null)
            {
                return LicenseResult.Failure(licenseError.Item1);
            }

            var demoDate = licenseError.Item2;
            if (demoDate != null)
            {
                if (licenseChecker.LicenseThisDataSource(demoDate.Value, out string message))
                {
                    _licenseChangeSubject.OnNext(Unit.Default);
                    return LicenseResult.Success(message);
                }
                return LicenseResult.Failure(message);
            }

            if (licenseChecker.LicenseThisDataSource(licenseKey, out string message2))
            {
                _licenseChangeSubject.OnNext(Unit.Default);
                return LicenseResult.Success(message2);
            }

            return LicenseResult.Failure(message2);
        }

        /// <summary>
        /// Returns null for an acceptable key and the error text otherwise; nothing is licensed or
        /// notified.
        /// </summary>
        public string ValidateLicenseKey(string licenseKey)
        {
            var (rawDataSource, _) = GetLicenseInterfaces();
            var licenseError = ValidateLicenseKey(licenseKey, _applicationInfo.ApplicationType, rawDataSource);
            return licenseError.Item1;
        }

        /// <summary>
        /// Each interface missing from the trunk raises InvalidOperationException instead of
        /// returning null, so callers never get a partial pair.
        /// </summary>
        private (IRawDataSource, IRawDataSourceLicenseKey) GetLicenseInterfaces()
        {
            if (_dataSourceController.RawDataSourceTrunk == null)
            {
                throw new InvalidOperationException("No raw data source trunk is available.");
            }

            var licenseChecker = _dataSourceController.RawDataSourceTrunk.GetInterface<IRawDataSourceLicenseKey>(RawDataSourceInterfaces.RawDataSourceLicense.ToString());
            if (licenseChecker == null)
            {
                throw new InvalidOperationException("The raw data source trunk did not provide a license checker.");
            }

            var rawDataSource = _dataSourceController.RawDataSourceTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.RawDataSourceTopInterface.ToString());
            if (rawDataSource == null)
            {
                throw new InvalidOperationException("The raw data source trunk did not provide a raw data source.");
            }

            return (rawDataSource, licenseChecker);
        }

        /// <summary>
        /// Item1 is an error message or null; Item2 is a demo expiration date or null. Checks run
        /// in order: length, demo code, the fixed SP928 model, then the device's own model number.
        /// </summary>
        private static Tuple<string, DateTime?> ValidateLicenseKey(string licenseKey, ApplicationTypes application, IRawDataSource rawDataSource)
        {
            if (licenseKey == null || licenseKey.Length != 8)
            {
                return Tuple.Create<string, DateTime?>("The license key must be 8 characters in length.", null);
            }
            // Uppercasing makes the key case-insensitive; because the length is exactly 8, the
            // substring below is the whole key.
            var key = licenseKey.ToUpper();
            // Any exception while reading the demo period is ignored and the key is then tried as
            // a full license; a demo period that fails date validation falls through the same way.
            try
            {
                var demoPeriod = Cryptography.GetDemoPeriod(key.Substring(0, 8), rawDataSource.DataSourceInfo.ModelNumber, rawDataSource.DataSourceInfo.SerialNumber);
                if (Cryptography.ValidateDemoDate(demoPeriod, out var expirationDate))
                {
                    return Tuple.Create<string, DateTime?>(null, expirationDate);
                }
            }
            catch
            {
            }

            // A key valid for the SP928 model with this device's serial is accepted, and a PGR2
            // source is additionally marked IsSP928.
            if (Cryptography.IsLicensed(key, "SP928", rawDataSource.DataSourceInfo.SerialNumber, SALT, application))
            {
                if (rawDataSource is IPGR2RawDataSource)
                {
                    ((IPGR2RawDataSource)rawDataSource).IsSP928 = true;
                }

                return Tuple.Create<string, DateTime?>(null, null);
            }
            if (Cryptography.IsLicensed(key, rawDataSource.DataSourceInfo.ModelNumber, rawDataSource.DataSourceInfo.SerialNumber, SALT, application))
            {
                return Tuple.Create<string, DateTime?>(null, null);
            }

            return Tuple.Create<string, DateTime?>("The license key is invalid.", null);
        }
    }
}
