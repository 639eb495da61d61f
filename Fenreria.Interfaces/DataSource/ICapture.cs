namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// How many frames a started data source delivers before it stops.
    /// </summary>
    public interface ICapture
    {
        /// <summary>
        /// 0 delivers frames until stopped.
        /// </summary>
        int NumFramesToProcess { get; set; }
    }
}
