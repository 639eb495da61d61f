namespace Fenreria.Interfaces
{
    /// <summary>
    /// The form a frame is saved in: RAW keeps its counts.
    /// </summary>
    public enum FrameDataType
    {
        RAW,
    }
}
