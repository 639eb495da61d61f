using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Typed values a frame carries besides its pixels.
    /// </summary>
    public interface IFrameMetadata
    {
        /// <summary>
        /// The value under the key, or the key's default when the frame carries none.
        /// </summary>
        T GetMetadata<T>(FrameMetadataKey<T> key);

        bool TryGetMetadata<T>(FrameMetadataKey<T> key, out T value);
    }
}
