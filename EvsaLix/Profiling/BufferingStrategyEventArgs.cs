/*
 * Carries the buffering strategy a raw data buffer's StrategyChanged event reports.
 */
namespace EvsaLix.Profiling
{
    public class BufferingStrategyEventArgs : AsyncEventArgs
    {
        public BufferingStrategyEventArgs(BufferingStrategy strategy) => Strategy = strategy;

        public BufferingStrategy Strategy { get; }
    }
}
