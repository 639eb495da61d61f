using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Buffers raw data by a <see cref="BufferingStrategy"/>.
    /// </summary>
    public interface IRawDataBuffer
    {
        event AsyncEventHandler<BufferingStrategyEventArgs> StrategyChanged;

        Task ChangeStrategy(BufferingStrategy strategy);

        Task<BufferingStrategy> GetStrategy();
    }
}
