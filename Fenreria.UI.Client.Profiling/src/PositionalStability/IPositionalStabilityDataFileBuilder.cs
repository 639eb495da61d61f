/*
 * Reads data from a stream and writes data to a stream.
 */
namespace Fenreria.UI.Client.PositionalStability
{
    using System.IO;

    public interface IPositionalStabilityDataFileBuilder
    {
        void ReadData(Stream stream);
        void WriteData(Stream stream);
    }
}
