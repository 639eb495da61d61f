using Fenreria.Interfaces.DataSource;

namespace Fenreria.Interfaces.BeamMaker
{
    public static class BeamMakerExtensions
    {
        /// <summary>
        /// The data-source name of the software camera.
        /// </summary>
        public const string DataSourceName = "BeamMaker";

        /// <summary>
        /// True for the software camera; false for any other data source and for none.
        /// </summary>
        public static bool IsBeamMaker(this IDSInfo info)
        {
            return info?.DataSourceName == DataSourceName;
        }
    }
}
