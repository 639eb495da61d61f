namespace EvsaLix.Profiling
{
    public static class RawDataHandler
    {
        /// <summary>
        /// The end of a chain: does nothing.
        /// </summary>
        public static readonly RawDataHandlerDelegate Empty = _ => default;
    }
}
