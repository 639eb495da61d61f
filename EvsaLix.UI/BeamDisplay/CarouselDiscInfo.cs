namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Where a disc is and how wide its beam is, in the units of its vertices.
    /// </summary>
    public class CarouselDiscInfo
    {
        public double BeamWidthX { get; set; }

        public double BeamWidthY { get; set; }

        public double ZLocation { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }
    }
}
