namespace Fenreria.Interfaces
{
    /// <summary>
    /// The form a frame is saved in: RAW (the default) keeps its counts, TiffFileImage is a TIFF
    /// file's bytes.
    /// </summary>
    public enum FrameDataType
    {
        RAW,
        TiffFileImage,
        Default = RAW,
    }
}
