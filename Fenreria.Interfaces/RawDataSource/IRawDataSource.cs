using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// A camera: its frame formats and its frames. Its changes call
    /// <see cref="IRawDataSourceChange"/> and <see cref="Profiling.Client.IGammaChange"/>.
    /// </summary>
    public interface IRawDataSource : ISupportServerChange
    {
        bool IsOnline { get; }

        /// <summary>
        /// The camera's name and serial number.
        /// </summary>
        IDSInfo DataSourceInfo { get; }

        /// <summary>
        /// Offers a further format, afterwards selectable by its name.
        /// </summary>
        void AddCustomFrameFormat(IRawFrame frameFormat);

        void SetFrameFormatByName(string name);

        IRawFrame CurrentFrameFormat { get; }

        /// <summary>
        /// The exponent of the camera's response: a pixel reads full scale × (signal / full
        /// scale) ^ Gamma; 1 is linear.
        /// </summary>
        double Gamma { get; set; }

        /// <summary>
        /// Takes the next frame in the current format: CurrentFrameFormat.Width * Height raw
        /// counts, row by row; null when no frame came in time (a triggered camera waiting for
        /// its trigger).
        /// </summary>
        int[] GrabFrame();
    }
}
