namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Is handed the frames the data source delivers.
    /// </summary>
    public interface IReceiveFrames
    {
        void ReceiveFrame(IFrame frame);
    }
}
