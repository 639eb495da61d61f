namespace EvsaLix
{
    /// <summary>
    /// Metadata keys with a fixed meaning.
    /// </summary>
    public static class ReservedMetadataKeys
    {
        /// <summary>
        /// The time the data was taken (a <see cref="System.DateTime"/>).
        /// </summary>
        public const string Time = "Time";
    }
}
