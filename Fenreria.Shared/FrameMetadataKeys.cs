using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// The metadata keys frames are tagged with.
    /// </summary>
    public static class FrameMetadataKeys
    {
        /// <summary>
        /// The z position (mm) of a caustic point's frame.
        /// </summary>
        public static readonly FrameMetadataKey<double> ZLocation = new FrameMetadataKey<double>("ZLocation", 0.0);
    }
}
