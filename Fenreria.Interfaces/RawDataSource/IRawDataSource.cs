using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// A camera: its frame formats and its frames.
    /// </summary>
    public interface IRawDataSource : ISupportServerChange
    {
        bool IsOnline { get; }

        /// <summary>
        /// Offers a further format, afterwards selectable by its name.
        /// </summary>
        void AddCustomFrameFormat(IRawFrame frameFormat);

        void SetFrameFormatByName(string name);

        IRawFrame FrameFormat { get; }

        /// <summary>
        /// Takes the next frame in the current format: FrameFormat.Width * Height raw counts,
        /// row by row.
        /// </summary>
        int[] GrabFrame();
    }
}
