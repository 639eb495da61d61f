namespace EvsaLix.Profiling
{
    public static class ProcessedDataHandler
    {
        /// <summary>
        /// The end of a chain: does nothing.
        /// </summary>
        public static readonly ProcessedDataHandlerDelegate Empty = _ => default;
    }
}
