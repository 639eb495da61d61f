namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// The data source's auto exposure: while on, each frame's peak goes to the exposure
    /// calculator until it reports OK.
    /// </summary>
    public interface IAutoX
    {
        bool AutoXEnabled { get; set; }

        bool AutoXOn { get; }

        /// <summary>
        /// Starts auto exposure when it is off and enabled, and stops it when it is on.
        /// </summary>
        void ToggleStart();
    }
}
