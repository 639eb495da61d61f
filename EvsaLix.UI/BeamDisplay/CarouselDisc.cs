namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// One beam cross-section for the carousel: a grid of VerticesWidth by VerticesHeight
    /// vertices, row by row, placed at ZLocation.
    /// </summary>
    public class CarouselDisc
    {
        public int VerticesWidth { get; set; }

        public int VerticesHeight { get; set; }

        /// <summary>
        /// Row-major: vertex (x, y) is at index y * VerticesWidth + x.
        /// </summary>
        public CarouselDiscVertex[] Vertices { get; set; }

        public double ZLocation { get; set; }

        /// <summary>
        /// The subtraction offset contained in the vertex values.
        /// </summary>
        public int SubtractionOffset { get; set; }

        public double MinX { get; set; }

        public double MaxX { get; set; }

        public double MinY { get; set; }

        public double MaxY { get; set; }
    }
}
