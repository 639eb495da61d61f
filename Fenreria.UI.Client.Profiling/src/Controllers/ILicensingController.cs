using System;
using System.Reactive;

namespace EvsaLix.UI.Controllers
{
    /// <summary>
    /// Whether the selected camera is licensed for the running application, and licence or demo
    /// keys applied to it.
    /// </summary>
    public interface ILicensingController
    {
        /// <summary>
        /// Fires when another camera is selected and when a key was applied.
        /// </summary>
        IObservable<Unit> LicenseChange { get; }

        /// <summary>
        /// Null with no camera selected; true for a camera that has no licence.
        /// </summary>
        bool? IsLicensed();

        LicenseResult License(string licenseKey);

        /// <summary>
        /// Null when the key is valid, otherwise the error text.
        /// </summary>
        string ValidateLicenseKey(string licenseKey);
    }
}
