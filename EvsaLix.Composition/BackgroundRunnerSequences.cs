namespace EvsaLix
{
    /// <summary>
    /// Places of background runners: <see cref="Shell"/> for the shell's own runners (others go
    /// at Shell + n after them), <see cref="Last"/> after every other.
    /// </summary>
    public static class BackgroundRunnerSequences
    {
        public static readonly Sequence Shell = new Sequence(1000);

        public static readonly Sequence Last = Sequence.Last;
    }
}
