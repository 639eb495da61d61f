using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Shared
{
    /// <summary>
    /// The metadata keys frames carry.
    /// </summary>
    public static class FrameMetadataKeys
    {
        public static readonly FrameMetadataKey<MultiTapStatus> Multitap = new FrameMetadataKey<MultiTapStatus>("Multitap", MultiTapStatus.NoMetadata);

        /// <summary>
        /// Where along the beam the frame was taken, in mm.
        /// </summary>
        public static readonly FrameMetadataKey<double> ZLocation = new FrameMetadataKey<double>("ZLocation", 0d);
    }
}
