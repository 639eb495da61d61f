/*
 * Chooses among the available data sources and tracks the one in use. Callers read the list and
 * the current selection, then call ConnectToDataSource or RefreshDataSources. They follow progress
 * through the selecting, selected and selection-failure streams, alongside the status, online and
 * error streams. Capture on the current source is switched through EnableCapture and
 * DisableCapture.
 */
using EvsaLix.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.UI.Client.Controllers
{
    public interface IDataSourceController
    {
        IReadOnlyList<IDSInfo> AvailableDataSources { get; }

        ICoreLogicTrunk RawDataSourceTrunk { get; }

        IDSInfo CurrentDataSource { get; }

        IObservable<IDSInfo> DataSourceSelectionFail { get; }

        IObservable<IDSInfo> DataSourceSelected { get; }

        /// <summary>
        /// Selecting, selected and selection-fail streams each carry the info of the source being
        /// chosen.
        /// </summary>
        IObservable<IDSInfo> DataSourceSelecting { get; }

        IObservable<IReadOnlyList<IDSInfo>> AvailableDataSourcesChange { get; }

        DataSourceStatus CurrentDataSourceStatus { get; }

        bool CurrentDataSourceOnline { get; }

        IObservable<bool> CurrentDataSourceOnlineChange { get; }

        IObservable<Exception> CurrentDataSourceError { get; }

        IObservable<DataSourceStatus> CurrentDataSourceStatusChange { get; }

        void ConnectToDataSource(IDSInfo dataSource);

        void DisableCapture();

        void EnableCapture();

        void RefreshDataSources();
    }
}
