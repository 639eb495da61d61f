using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A region of the frame with results of its own; its changes of size or place call
    /// <see cref="IPartitionChange"/>.
    /// </summary>
    public interface IPartition : ILimit, ISupportServerChange
    {
        /// <summary>
        /// Stays the same when the partition is renamed.
        /// </summary>
        string Id { get; }

        string Name { get; }
    }

    /// <summary>
    /// A rectangle of the frame: size and offsets are fractions of the frame, within the frame
    /// format (pixels) it was last given.
    /// </summary>
    public interface ILimit
    {
        double Width { get; set; }

        double Height { get; set; }

        double OffsetX { get; set; }

        double OffsetY { get; set; }

        /// <summary>
        /// The frame format in pixels, the most the rectangle can take.
        /// </summary>
        void SetFrameFormat(int width, int height);

        int MaxWidth { get; }

        int MaxHeight { get; }

        /// <summary>
        /// The rectangle in pixels of the frame format.
        /// </summary>
        ILimitingFormat LimitingFormat { get; }
    }

    /// <summary>
    /// A shape that limits the pixels the calculations read: its size and centre.
    /// </summary>
    public interface ILimitingFormat
    {
        double Width { get; }

        double Height { get; }

        System.Windows.Point Center { get; }
    }

    /// <summary>
    /// Told when a partition (the sender) changes its size or place.
    /// </summary>
    public interface IPartitionChange : IServerChange
    {
        void FormatChanged(object sender);
    }
}
