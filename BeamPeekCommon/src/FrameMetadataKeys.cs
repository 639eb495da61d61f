/*
 * Declares three double-typed frame metadata keys, for beam width and centroid X and Y, and an
 * enum whose member names match the keys' string names.
 */
using Fenreria.Interfaces;
using Fenreria.Shared;

namespace BeamPeekCommon
{
    public enum BPFrameState { BEAMWIDTH, CENTROID_X, CENTROID_Y }

    public static class BPFrameMetadataKeys
    {
        /// <summary>
        /// Each key's string name is spelled the same as the matching BPFrameState member.
        /// </summary>
        public static readonly FrameMetadataKey<double> BeamWidth = new FrameMetadataKey<double>("BEAMWIDTH", 0.0);
        public static readonly FrameMetadataKey<double> CentroidX = new FrameMetadataKey<double>("CENTROID_X", 0.0);
        public static readonly FrameMetadataKey<double> CentroidY = new FrameMetadataKey<double>("CENTROID_Y", 0.0);
    }
}
