namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A region of the frame with results of its own; sizes and offsets are fractions of the frame.
    /// </summary>
    public interface IPartition
    {
        string Id { get; }

        string Name { get; }

        double Width { get; }

        double Height { get; }

        double OffsetX { get; }

        double OffsetY { get; }
    }
}
