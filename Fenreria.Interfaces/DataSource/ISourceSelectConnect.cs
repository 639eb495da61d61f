using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Selects the data source (camera) the data-source trunk works with and connects to it.
    /// </summary>
    public interface ISourceSelectConnect : ISupportServerChange
    {
        /// <summary>
        /// The selected data source as it was passed in, null when none is.
        /// </summary>
        IDSInfo DataSourceInfo { get; }

        /// <summary>
        /// The connected camera's own trunk (RAW_DATA_SOURCE, EGB, …), null when none is selected.
        /// </summary>
        ICoreLogicTrunk RawDataSourceTrunk { get; }

        /// <summary>
        /// Connects the data source; null deselects. A failure leaves no source selected.
        /// </summary>
        void SelectDataSource(IDSInfo dataSourceInfo);
    }
}
