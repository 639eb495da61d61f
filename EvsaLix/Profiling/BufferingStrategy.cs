namespace EvsaLix.Profiling
{
    /// <summary>
    /// How raw data waits for processing.
    /// </summary>
    public enum BufferingStrategy
    {
        /// <summary>Not buffered: handed on at once.</summary>
        PassThrough,
        /// <summary>All data is queued.</summary>
        ExtendBuffer,
        /// <summary>Only the newest data waits; older waiting data is dropped.</summary>
        DropOldest,
    }
}
