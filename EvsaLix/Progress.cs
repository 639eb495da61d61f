namespace EvsaLix
{
    /// <summary>
    /// How far a piece of work has come, as a percentage from 0 to 100.
    /// </summary>
    public sealed class Progress
    {
        /// <summary>
        /// No work done yet.
        /// </summary>
        public static readonly Progress Empty = new Progress(0);

        private Progress(double percentage) => Percentage = percentage;

        public double Percentage { get; }

        public static Progress FromPercentage(double percentage) => new Progress(percentage);
    }
}
