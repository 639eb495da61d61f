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

        /// <summary>
        /// The beam centroid's x coordinate.
        /// </summary>
        public static readonly ResultIdentifier CentroidX = new ResultIdentifier("centroidX");

        /// <summary>
        /// The beam centroid's y coordinate.
        /// </summary>
        public static readonly ResultIdentifier CentroidY = new ResultIdentifier("centroidY");

        /// <summary>
        /// The beam width in the chosen basis.
        /// </summary>
        public static readonly ResultIdentifier BeamWidth = new ResultIdentifier("BeamWidth");

        /// <summary>
        /// The size of a pixel, from the frame's pixel scale.
        /// </summary>
        public static readonly ResultIdentifier PixelPitch = new ResultIdentifier("frameInfoPixelScale");
    }
}
