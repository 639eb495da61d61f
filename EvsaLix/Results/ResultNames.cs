namespace EvsaLix.Results
{
    /// <summary>
    /// Results every result engine gives.
    /// </summary>
    public static class ResultNames
    {
        /// <summary>
        /// The time of the frame the results were computed from (a <see cref="DateTimeResultValue"/>).
        /// </summary>
        public static readonly ResultIdentifier Timestamp = new ResultIdentifier("Timestamp");
    }
}
