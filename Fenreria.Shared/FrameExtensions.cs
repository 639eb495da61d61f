using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// What a frame tells beyond its members.
    /// </summary>
    public static class FrameExtensions
    {
        extension(IFrame frame)
        {
            /// <summary>
            /// The count subtracted from every pixel before the frame was handed on: none, the
            /// frames carry the camera's counts from zero (a baseline is taken off by Ultracal,
            /// which clamps at zero).
            /// </summary>
            public int SubtractionOffset => 0;
        }
    }
}
