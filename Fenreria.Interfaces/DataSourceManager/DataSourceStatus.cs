namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// The state of the selected data source. Callers spell the running state several ways; the
    /// spellings share its value.
    /// </summary>
    public enum DataSourceStatus
    {
        /// <summary>No data source is selected.</summary>
        Invalid,
        Stopped,
        Running,
        Paused,
        CONNECTED = Running,
        Capturing = Running,
        Capture = Running,
        LIVE = Running,
        OpenForAcquisition = Running,
    }
}
