using System;
using EvsaLix.Application;

namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// A camera licensed per application.
    /// </summary>
    public interface IRawDataSourceLicense
    {
        bool IsLicensed(ApplicationTypes application);
    }

    /// <summary>
    /// Stores on the camera a licence that was validated: a key, or a demo until a date.
    /// </summary>
    public interface IRawDataSourceLicenseKey
    {
        bool LicenseThisDataSource(DateTime expiration, out string message);

        bool LicenseThisDataSource(string licenseKey, out string message);
    }
}
