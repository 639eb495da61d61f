namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Takes the frame data its lines index into.
    /// </summary>
    public interface IAcceptData
    {
        int[] Data { get; set; }
    }
}
