namespace Fenreria.Interfaces
{
    /// <summary>
    /// Names one typed metadata value a frame can carry, with the value it has when a frame
    /// carries none.
    /// </summary>
    public class FrameMetadataKey<T>
    {
        public FrameMetadataKey(string name, T defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }

        public T DefaultValue { get; }
    }
}
