/*
 * Enumerates core logic kinds, with one name kept as an alias.
 */
namespace Fenreria.UI.Client.Controllers
{
    public enum CoreLogicType
    {
        Main,
        DataSource,
        RawDataSource,
        SourceSelect,
        ResultEngine,
        ResultTranslator,
        PartitionManager,
        MasterClient,
        Logger,
        Automation,
        PowerMeter,
        /// <summary>
        /// Has the same value as Main, so a switch cannot list both as separate cases.
        /// </summary>
        Process = Main,
    }
}
