using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.PGRCamera
{
    /// <summary>
    /// A camera of the PGR2 kind, which may be licensed as the SP928 model.
    /// </summary>
    public interface IPGR2RawDataSource : IRawDataSource
    {
        bool IsSP928 { get; set; }
    }
}
