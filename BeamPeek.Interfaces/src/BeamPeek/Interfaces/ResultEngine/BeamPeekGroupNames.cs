/*
 * Two sets of group names: both use "laser", but the frame group reads "frame" in one and "Frame
 * (Quantitative)" in the other, so the two classes aren't interchangeable.
 */
namespace BeamPeek.Interfaces.ResultEngine
{
    public static class BeamPeekResultGroupNames
    {
        public const string FRAME = "frame";
        public const string LASER = "laser";
    }

    public static class BeamPeekGroupNames
    {
        public const string Frame = "Frame (Quantitative)";
        public const string Laser = "laser";
        public const string Hardware = "Hardware";
    }
}
