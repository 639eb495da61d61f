namespace EvsaLix.Profiling
{
    /// <summary>
    /// The places of processed data handlers in a flow; lower places are served first, handlers
    /// without a place (the results) last.
    /// </summary>
    public static class ProcessedDataHandlingSequences
    {
        /// <summary>
        /// The displays, served before the results so a frame is shown without waiting for them.
        /// </summary>
        public static readonly Sequence Display = new Sequence(100);
    }
}
