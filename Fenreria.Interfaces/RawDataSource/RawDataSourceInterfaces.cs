namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// Keys of a camera's trunk. Callers spell one service several ways; the spellings of one
    /// service share a value, so they name one key.
    /// </summary>
    public enum RawDataSourceInterfaces
    {
        /// <summary>The camera (IRawDataSource).</summary>
        RAW_DATA_SOURCE,
        /// <summary>Exposure, gain and black level (IEGB).</summary>
        EGB,
        /// <summary>The camera's licence (IRawDataSourceLicense, IRawDataSourceLicenseKey).</summary>
        RawDataSourceLicense,
        /// <summary>The hardware trigger (ITrigger).</summary>
        ITrigger,
        IEGBServer,
        IBinning,
        IBitsPerPixel,
        /// <summary>The selected camera's trunk, on the data-source trunk.</summary>
        ISupportInterfaceX,
        IRawDataSource = RAW_DATA_SOURCE,
        RawDataSource = RAW_DATA_SOURCE,
        RawDataSourceTopInterface = RAW_DATA_SOURCE,
        IRawDataSourceTrunk = RAW_DATA_SOURCE,
        IEGB = EGB,
        IRawDataSourceLicense = RawDataSourceLicense,
    }
}
