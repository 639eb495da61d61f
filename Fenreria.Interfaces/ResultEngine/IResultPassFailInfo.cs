namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A result that tells why it failed; the message may name results and partitions as
    /// "${Result}" or "${Result.Partition}".
    /// </summary>
    public interface IResultPassFailInfo
    {
        string FailureMessage { get; }
    }
}
