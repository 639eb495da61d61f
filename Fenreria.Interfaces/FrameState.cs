namespace Fenreria.Interfaces
{
    /// <summary>
    /// Keys of a frame's persisted state: its data, and the kind of data (FrameDataType).
    /// </summary>
    public enum FrameState
    {
        Data,
        DataType,
    }
}
