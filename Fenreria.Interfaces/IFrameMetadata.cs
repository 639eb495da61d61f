namespace Fenreria.Interfaces
{
    /// <summary>
    /// Typed values a frame carries besides its pixels, such as the z location it was taken at.
    /// </summary>
    public interface IFrameMetadata
    {
        bool TryGetMetadata<T>(FrameMetadataKey<T> key, out T value);

        /// <summary>
        /// The value under the key, or the key's default when the frame carries none.
        /// </summary>
        T? GetMetadata<T>(FrameMetadataKey<T> key) where T : struct;

        void SetMetadata<T>(FrameMetadataKey<T> key, T value);

        void ClearMetadata();
    }
}
