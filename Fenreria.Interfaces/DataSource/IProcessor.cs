namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Processes the camera's frames before they are buffered: each frame handed on is the sum of
    /// the last FrameSummingCount frames, averaged over the last FrameAverageCount such sums.
    /// 1 leaves the frames as they come. Changes call Profiling.Client.IProcessorChange.
    /// </summary>
    public interface IProcessor
    {
        ushort FrameSummingCount { get; set; }

        ushort FrameAverageCount { get; set; }
    }
}
