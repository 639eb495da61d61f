using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// How many frames a started data source delivers before it stops, and what it captures.
    /// Changes call Profiling.Client.ICaptureChange and ICaptureRateChange.
    /// </summary>
    public interface ICapture : ISupportServerChange
    {
        /// <summary>
        /// 0 delivers frames until stopped.
        /// </summary>
        int NumFramesToProcess { get; set; }

        /// <summary>
        /// The bytes one frame of the camera's current format takes in the frame buffer.
        /// </summary>
        ulong BufferedFrameSize { get; }
    }
}
