using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;

namespace BeamPeek.UI.Composition
{
    /// <summary>
    /// The BeamPeek trunk's parts by core logic type, for the client controllers (025) that look
    /// them up this way: the application trunk, its data-source trunk and the connected camera's
    /// trunk, the result engine and translator. Each is looked up when asked, so the camera's trunk
    /// follows the connection; a part the trunk does not have is null.
    /// </summary>
    public class BeamPeekTrunkFactory : ITrunkFactory
    {
        private readonly ICoreLogicTrunk _bpTrunk;

        public BeamPeekTrunkFactory(ICoreLogicTrunk bpTrunk)
        {
            _bpTrunk = bpTrunk ?? throw new ArgumentNullException(nameof(bpTrunk));
        }

        public ICoreLogicTrunk GetTrunk(CoreLogicType coreLogicType) => Get(coreLogicType) as ICoreLogicTrunk;

        public ISupportGetInterfaceX GetSupportInterface(CoreLogicType coreLogicType) => Get(coreLogicType) as ISupportGetInterfaceX;

        public ISupportServerChange GetSupportServer(CoreLogicType coreLogicType) => Get(coreLogicType) as ISupportServerChange;

        private ISupportGetInterfaceX DataSourceTrunk => _bpTrunk.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX;

        private ISourceSelectConnect SourceSelect => DataSourceTrunk?.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISourceSelectConnect;

        private object Get(CoreLogicType coreLogicType)
        {
            switch (coreLogicType)
            {
                case CoreLogicType.Main:
                    return _bpTrunk;
                case CoreLogicType.DataSource:
                    return DataSourceTrunk;
                case CoreLogicType.SourceSelect:
                    return SourceSelect;
                case CoreLogicType.RawDataSource:
                    return SourceSelect?.RawDataSourceTrunk;
                case CoreLogicType.PowerMeter:
                    return (SourceSelect?.RawDataSourceTrunk as ISupportGetInterfaceX)?.GetInterfaceX("POWERMETER_TRUNK");
                case CoreLogicType.ResultEngine:
                    return _bpTrunk.GetInterfaceX("RESULT_ENGINE");
                case CoreLogicType.ResultTranslator:
                    return _bpTrunk.GetInterfaceX("RESULT_TRANSLATOR");
                default:
                    return null;
            }
        }
    }
}
