namespace Fenreria.UI.Client.Configuration
{
    /// <summary>
    /// What a data file holds: the number of frames persisted in it.
    /// </summary>
    public class DataFileDetails
    {
        public DataFileDetails(int frameCount)
        {
            FrameCount = frameCount;
        }

        public int FrameCount { get; }
    }
}
