namespace Fenreria.Interfaces.DataSourceManager
{
    public enum DataSourceStatus
    {
        /// <summary>No data source is selected.</summary>
        Invalid,

        Stopped,

        Running,

        Paused
    }
}
