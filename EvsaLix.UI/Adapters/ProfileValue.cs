namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// One sample of a profile: the intensity at a position along the cut.
    /// </summary>
    public readonly struct ProfileValue
    {
        public ProfileValue(double position, double intensity)
        {
            Position = position;
            Intensity = intensity;
        }

        public double Position { get; }

        public double Intensity { get; }
    }
}
