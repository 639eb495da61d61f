// Stands in for the software camera "BeamMaker" (Fenreria.Source.BeamMaker.dll), a data source
// the data server loads: this provider offers its one camera, with the name and serial number
// the BeamPeek instrument simulator reports for its camera.
using System.Collections.Generic;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Offers the software camera to the data server.
    /// </summary>
    public class BeamMakerProvider : IRawDataSourceProvider
    {
        public const string SerialNumber = "BeamMaker";

        public IList<IDSInfo> EnumerateDataSources()
        {
            return new List<IDSInfo> { new DSInfo(BeamMakerExtensions.DataSourceName, SerialNumber) };
        }

        /// <summary>
        /// A new camera for the software camera's name and serial, null for any other.
        /// </summary>
        public ICoreLogicTrunk CreateRawDataSourceTrunk(IDSInfo dataSourceInfo)
        {
            return dataSourceInfo.IsBeamMaker() && dataSourceInfo.SerialNumber == SerialNumber
                ? new BeamMakerCamera().Trunk
                : null;
        }
    }
}
