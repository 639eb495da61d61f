/*
 * Keeps two bindable flags for a report view: IsEnabled follows the report generator's
 * CanCreateReport stream, and IsConnected is recomputed whenever the save/load component or the
 * device connector raises its status callback. The constructor pulls those components out of the
 * trunk by string key and registers a router with each. It throws InvalidOperationException if any
 * lookup or registration fails. Both callbacks lead into CheckConnection, which reads the
 * connector's current device and the save/load status.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common.Routers;
using static BeamPeek.Interfaces.Events;
using BeamPeekCommon.Routers;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Report;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.UI.ViewModels
{
    public class BPReportViewModel : ReportViewModel, INotifyPropertyChanged
    {
        private IReportGenerator _reportGenerator;
        private readonly IBeamPeekSaveLoad _saveLoad;
        private bool _isEnabled;
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly IBeamPeekConnector _beamPeekConnector;
        /// <summary>
        /// Starts true, so the view treats the source as connected until the first CheckConnection
        /// call replaces the value.
        /// </summary>
        private bool _isConnected = true;

        public BPReportViewModel(ICoreLogicTrunk bpTrunk, IReportGenerator reportGenerator, IPersisterSelector persisterSelector,IProcessExecutor processExecutor):base(reportGenerator,persisterSelector,processExecutor)
        {
            this._reportGenerator = reportGenerator;

            // StartWith(false) makes the first value false, so IsEnabled stays off until the
            // generator reports that a report can be created.
            reportGenerator.CanCreateReport.ObserveOnUIScheduler().StartWith(false).Subscribe(x =>
             {
                 OnReportAvailable(x);
             });

            // The connector is looked up through this data-source trunk further down, so this
            // lookup has to come first.
            _dsTrunk = ((ISupportGetInterfaceX)bpTrunk).GetInterfaceX("DATASOURCE_TRUNK") is ISupportGetInterfaceX supportGetInterfaceX
                ? supportGetInterfaceX
                : throw new InvalidOperationException("BPReportViewModel can't locate DataSourceTrunk");

            _saveLoad = ((ISupportGetInterfaceX)bpTrunk).GetInterfaceX("SAVE_LOAD") is IBeamPeekSaveLoad beamPeekSaveLoad 
                ? beamPeekSaveLoad 
                : throw new InvalidOperationException("BPReportViewModel can't locate BeamPeekSaveLoad");

            SaveLoadRouter saveLoadRouter = new SaveLoadRouter();
            saveLoadRouter.SaveLoadStatusChange += new BeamPeek.Interfaces.Events.Void_Object(this.LoadSaveStatusChanged);
            // The save/load object is cast directly to ISupportServerChange, and a false result
            // from registration aborts construction.
            if (!((ISupportServerChange)this._saveLoad).AddCallback(saveLoadRouter))
                throw new InvalidOperationException("BPReportViewModel can't add callback to IBeamPeekSaveLoad");

            _beamPeekConnector = this._dsTrunk.GetInterfaceX("CONNECTOR") is IBeamPeekConnector beamPeekConnector
                ? beamPeekConnector
                : throw new InvalidOperationException("BPReportViewModel can't locate BeamPeekConnector");

            ConnectedDeviceChangeRouter deviceChangeRouter = new ConnectedDeviceChangeRouter();
            deviceChangeRouter.ConnectedDeviceChanged += new Void_Object(this.OnConnectedDeviceChange);

            if (!this._beamPeekConnector.AddCallback(deviceChangeRouter))
            {
                throw new InvalidOperationException("Couldn't add callback to IBeamPeekConnector");
            }

            this._beamPeekConnector.EventRefresh(deviceChangeRouter);
        }

        private void LoadSaveStatusChanged(object sender)
        {
            // Only events raised by the save/load object held here are accepted; any other sender
            // throws.
            if (sender != this._saveLoad)
                throw new InvalidOperationException("Incorrect object fired LoadBPInfoChange event");

            this.CheckConnection();
        }

        private void OnConnectedDeviceChange(object sender)
        {
            // Same sender rule as LoadSaveStatusChanged, here checked against the connector.
            if (sender != this._beamPeekConnector)
                throw new InvalidOperationException("Incorrect object fired run manager event");
            this.CheckConnection();
        }

        private void CheckConnection()
        {
            // True when no device is connected but a file has been loaded.
            bool fileLoaded = this._beamPeekConnector.ConnectedDevice == null && this._saveLoad.Status == BeamPeek.Interfaces.BeamPeek.BPSaveLoadStatus.FileLoaded;
            // Example: no device with status FileLoaded gives true; a connected device gives true
            // whatever the status; no device with any other status gives false.
            this.IsConnected = this._beamPeekConnector.ConnectedDevice != null | fileLoaded;
        }

        private void OnReportAvailable(bool x)
        {
            this.IsEnabled = x;
        }

        public bool IsEnabled
        {
            get=> _isEnabled;
            set
            {
                _isEnabled = value;
                // Raises the change notification on every set, even when the value has not
                // changed.
                NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        public bool IsConnected
        {
            get => this._isConnected;
            set
            {
                this._isConnected = value;
                this.NotifyOfPropertyChange(nameof(IsConnected));
            }
        }
    }
}
