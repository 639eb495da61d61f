namespace EvsaLix
{
    /// <summary>
    /// Events per second, averaged over one, three and five seconds.
    /// </summary>
    public readonly struct Rate
    {
        public Rate(double oneSecond, double threeSeconds, double fiveSeconds)
        {
            OneSecond = oneSecond;
            ThreeSeconds = threeSeconds;
            FiveSeconds = fiveSeconds;
        }

        public double OneSecond { get; }

        public double ThreeSeconds { get; }

        public double FiveSeconds { get; }

        public override string ToString() => $"{OneSecond:0.##}/s (3 s: {ThreeSeconds:0.##}/s, 5 s: {FiveSeconds:0.##}/s)";
    }
}
