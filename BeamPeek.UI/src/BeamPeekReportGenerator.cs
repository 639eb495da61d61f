/*
 * Tracks whether a PDF report can be produced and builds and exports one on request. The
 * constructor registers routers with the run manager, the save/load interface and the device
 * connector. Each of their events goes through UpdateAvailability, which pushes a fresh
 * EvaluateAvailability result into the subject behind CanCreateReport. CreateReport awaits
 * GetReportDisplays, which renders the caustic and 3D displays concurrently and passes the images
 * to CombineReportData, where results and configuration and hardware values are gathered from the
 * trunk. GenerateReport binds that data to the report layout before ExportToPdf. If a display
 * export fails, the data assembled so far is still exported, and the partial exception is rethrown
 * to the caller.
 */
namespace BeamPeek.UI;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using DevExpress.XtraReports.UI;
using EvsaLix.UI;
using EvsaLix.UI.Report;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using Interfaces.BeamPeek;
using Interfaces.Common;
using Interfaces.Common.Routers;
using Interfaces.Hardware;
using Interfaces.ResultEngine;
using Converters;
using BeamPeekCommon.Routers;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Templates;
using CoreLogicInterfaces = BeamPeekCommon.BeamPeekInterfaces;
using SharedInterfaces = BeamPeek.Interfaces.DataSource.BeamPeekDataSourceInterfaces;
using HardwareTrunkInterfaces = BeamPeek.Interfaces.Hardware.BeamPeekHardwareInterfaces;
using ResultEngineInterfaces = BeamPeek.Interfaces.ResultEngine.BeamPeekResultEngineInterfaces;

/*
 * 2 Entry points into a IReportGenerator
 *      - ReportGenerator first asks for an indication that it'll be able to perform it's role. e.g.
 *       say my machine were still aligning or waiting for a button press. We can't generate a report then
 *      - At some point a directive from the user says give me a report (in this case export to file).
 *         Get the report ready and generate the file back to the user.
 */
public class BeamPeekReportGenerator : EvsaLix.Extensions.DisposableBase, IReportGenerator
{
    private readonly ICoreLogicTrunk _bpTrunk;
    private readonly IDisplayExporter _displayExporter;
    private readonly ViewModels.ResultsViewModel _resultCollection;
    private readonly IBeamPeekRunManager _runManager;
    private readonly IBeamPeekSaveLoad _saveLoad;
    /// <summary>
    /// Fed only by UpdateAvailability, which the three event handlers call.
    /// </summary>
    private readonly Subject<bool> _canCreateReport = new();
    /// <summary>
    /// Resolved once in the constructor and used there to find the connector; CombineReportData
    /// does its own lookup rather than reading this field.
    /// </summary>
    private readonly ISupportGetInterfaceX _dsTrunk;
    private readonly IBeamPeekConnector _beamPeekConnector;

    /// <summary>
    /// The order of wiring matters: _saveLoad and the connector must be resolved before their
    /// AddCallback calls, and the connector router is registered before EventRefresh is handed that
    /// same router. A failed registration throws InvalidOperationException from the constructor.
    /// </summary>
    public BeamPeekReportGenerator(ICoreLogicTrunk bpTrunk, IBeamPeekRunManager runManager, IDisplayExporter displayExporter, ViewModels.ResultsViewModel resultCollection)
    {
        _bpTrunk = bpTrunk;
        _displayExporter = displayExporter;
        _resultCollection = resultCollection;
        // A null run manager fails here, before any callback is registered.
        _runManager = runManager ?? throw new InvalidOperationException("BeamPeekReportGenerator failed to get IBeamPeekRunManager from container");
        _saveLoad = ((ISupportGetInterfaceX)bpTrunk).GetInterfaceX(CoreLogicInterfaces.SAVE_LOAD.ToString()) as IBeamPeekSaveLoad;

        // Listen for a change in the Run Manager
        var resultRP = new BeamPeekRunManagerRouter();
        resultRP.RunStatusChange += RunStatusChanged;
        // AddCallback reports failure by returning false rather than throwing, so the result is
        // checked and turned into an exception.
        if (!_runManager.AddCallback(resultRP))
        {
            throw new InvalidOperationException("Couldn't add callback to IRunManagerChange");
        }

        //Listen for changes from the SaveLoad interface so that we can ungrey the report button when we have an ID
        var saveLoadRouter = new SaveLoadRouter();
        saveLoadRouter.SaveLoadStatusChange += LoadSaveStatusChanged;
        if (!_saveLoad.AddCallback(saveLoadRouter))
        {
            throw new InvalidOperationException("BeamPeekReportGenerator can't add callback to IBeamPeekSaveLoad");
        }

        // Unlike the lookups on either side, a missing data source trunk is caught here with its
        // own message.
        _dsTrunk = _bpTrunk.GetInterfaceX(CoreLogicInterfaces.DATASOURCE_TRUNK.ToString()) as ISupportGetInterfaceX ??
                   throw new InvalidOperationException("BeamPeekReportGenerator can't locate DataSourceTrunk");
        
        _beamPeekConnector = _dsTrunk.GetInterfaceX(SharedInterfaces.CONNECTOR.ToString()) as IBeamPeekConnector;

        var connectedDeviceRouter = new ConnectedDeviceChangeRouter();
        connectedDeviceRouter.ConnectedDeviceChanged += OnConnectedDeviceChange;
        if (!_beamPeekConnector.AddCallback(connectedDeviceRouter))
        {
            throw new InvalidOperationException("Couldn't add callback to IBeamPeekConnector");
        }

        // Called only after the handler is attached, so whatever EventRefresh triggers on this
        // router already reaches OnConnectedDeviceChange.
        _beamPeekConnector.EventRefresh(connectedDeviceRouter);
    }

    /// <summary>
    /// Each of the three handlers checks the sender against the instance it subscribed to and
    /// throws on a mismatch before recalculating availability.
    /// </summary>
    private void OnConnectedDeviceChange(object sender)
    {
        if (sender != _beamPeekConnector) throw new InvalidOperationException("Incorrect object fired run manager event");

        UpdateAvailability();
    }
    
    private void LoadSaveStatusChanged(object sender)
    {
        if (sender != _saveLoad) throw new InvalidOperationException("Incorrect object fired LoadBPInfoChange event");

        UpdateAvailability();
    }

    /// <summary>
    /// Defer runs EvaluateAvailability at subscription time rather than when the property is read,
    /// so each subscriber first receives the state as of subscribing and then every later push from
    /// the subject.
    /// </summary>
    public IObservable<bool> CanCreateReport => Observable.Defer(() => _canCreateReport.StartWith(EvaluateAvailability()));

    private void RunStatusChanged(object sender)
    {
        if (sender != _runManager) throw new InvalidOperationException("Incorrect object fired run manager event");

        UpdateAvailability();
    }

    private void UpdateAvailability()
    {
        _canCreateReport.OnNext(EvaluateAvailability());
    }

    /// <summary>
    /// True when the run status is Stopped, or when no device is connected and the save/load status
    /// is BPSAVELOAD_DONE_SUCCESS. Example: any status other than Stopped with a device attached
    /// gives false; the same status with no device and a successful load gives true.
    /// </summary>
    private bool EvaluateAvailability()
    {
        var validReportExists = ConnectedDevice == null && _saveLoad.Status == BPSaveLoadStatus.BPSAVELOAD_DONE_SUCCESS;
        // Subject has no replay, so CanCreateReport starts each subscription with the current value.
        return _runManager.Status == RunStatus.Stopped || validReportExists;
    }

    /// <summary>
    /// Read from the connector on each access; null means no device is attached.
    /// </summary>
    private IBPInfo ConnectedDevice => _beamPeekConnector.ConnectedDevice;

    /// <summary>
    /// Only PartialBeamPeekReportException is caught: the partial PDF is written to fileName and
    /// the same exception is rethrown so the caller learns the report was incomplete. Any other
    /// exception from GetReportDisplays propagates without a file being written.
    /// </summary>
    public async Task CreateReport(string fileName)
    {
        BeamPeekReportData reportData;
        try
        {
            reportData = await GetReportDisplays();
        }
        catch (PartialBeamPeekReportException e)
        {
            //Still generate a partial report...
            using var partialReport = GenerateReport(e.ReportData);
            partialReport.ExportToPdf(fileName);
            // The bare throw keeps the original stack trace; the partial file has already been
            // written by this point.
            throw;
        }

        // The using declaration disposes the report once the method returns, after the PDF is
        // written.
        using var report = GenerateReport(reportData);
        report.ExportToPdf(fileName);
    }

    /// <summary>
    /// Builds one row per enabled result, in the group's enumeration order; a group with no enabled
    /// results gives an empty list. Statistics are looked up by the keys min, max, mean and stddev,
    /// so each result must expose those entries.
    /// </summary>
    private List<ReportResultsInfo> CreateReportResultsList(EvsaLix.UI.Results.ResultGroup displayGroup)
    {
        var frameResultsList = new List<ReportResultsInfo>();

        var resultsList = displayGroup.EnabledResults.ToList();

        foreach (var result in resultsList)
        {
            var frameResult = new ReportResultsInfo(
                result.DisplayInfo.DisplayName,
                result.Value.Value,
                GetUnits(result.Units),
                result.DisplayInfo.IsIso,
                result["min"].Value,
                result["max"].Value,
                result["mean"].Value,
                result["stddev"].Value);

            frameResultsList.Add(frameResult);
        }

        return frameResultsList;
    }

    /// <summary>
    /// Renders an already laid-out WPF control at 96 DPI into a PNG held in memory, then reloads it
    /// as a BitmapImage. ActualWidth and ActualHeight are truncated to whole pixels. The stream is
    /// left open because, with the default cache option, BitmapImage may read from it after
    /// EndInit.
    /// </summary>
    private BitmapSource RenderImage(System.Windows.Controls.UserControl control)
    {
        var rtb = new RenderTargetBitmap((int)control.ActualWidth, (int)control.ActualHeight, 96, 96,
            System.Windows.Media.PixelFormats.Pbgra32);
        rtb.Render(control);
        var enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
        enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));
        var stream = new MemoryStream();

        enc.Save(stream);
        // Rewinds the stream so the decoder starts at the PNG header rather than at the end of
        // what Save wrote.
        stream.Position = 0;

        var bmp1 = new System.Windows.Media.Imaging.BitmapImage();
        bmp1.BeginInit();

        bmp1.StreamSource = stream;
        bmp1.EndInit();
        return bmp1;
    }

    private string GetUnits(object units)
    {
        return units is OptionListViewModel optionListViewModel ? optionListViewModel.SelectedOption : units.ToString();
    }

    /// <summary>
    /// Both exports are started before either is awaited, so they run concurrently. If either
    /// faults, WhenAll throws; the catch uses the result of each task that did not fault and null
    /// for each that did, then wraps the original exception together with that data. If both fault,
    /// the data carries no graphics.
    /// </summary>
    private async Task<BeamPeekReportData> GetReportDisplays()
    {
        // The caustic display is requested at 700 by 800 and the 3D display at 400 by 800, with
        // the same second argument for both.
        var displayExportOptions = new DisplayExportOptions(new System.Windows.Size(700, 800), 110);
        var exportCausticTask = _displayExporter.ExportCausticDisplay(displayExportOptions);

        var displayExportOptions3D = new DisplayExportOptions(new System.Windows.Size(400, 800), 110);
        var export3DFrameTask = _displayExporter.ExportThreeDimensionalDisplay(displayExportOptions3D);

        BitmapSource causticDisplay;
        BitmapSource beamDisplay3D;

        try
        {
            var displays = await Task.WhenAll(exportCausticTask, export3DFrameTask);
            causticDisplay = displays[0];
            beamDisplay3D = displays[1];
            var reportData = CombineReportData(causticDisplay, beamDisplay3D);
            return reportData;
        }
        // Produce a partial report if we get a partial failure 
        catch (Exception e)
        {
            // WhenAll throws only after both tasks have finished, so reading Result on a task that
            // did not fault does not block.
            causticDisplay = exportCausticTask.IsFaulted ? null : exportCausticTask.Result;
            beamDisplay3D = export3DFrameTask.IsFaulted ? null : export3DFrameTask.Result;
            var reportData = CombineReportData(causticDisplay, beamDisplay3D);
            throw new PartialBeamPeekReportException(reportData, e.Message, e);
        }
    }

    /// <summary>
    /// Takes rows from the groups named Frame (Quantitative) and laser, matching the exact strings
    /// BeamPeekResultsFilter assigns. A missing group leaves an empty list, and if a name repeats,
    /// the last match wins. Hardware-group results are not collected; the offsets come from the
    /// device instead. Every interface lookup throws InvalidOperationException when it fails,
    /// except the hardware device, which is not checked.
    /// </summary>
    private BeamPeekReportData CombineReportData(BitmapSource causticDisplay, BitmapSource beamDisplay3D)
    {
        var frameResults = new List<ReportResultsInfo>();
        var laserResults = new List<ReportResultsInfo>();
        var groups = _resultCollection.Groups.ToList();

        foreach (var group in groups)
        {
            if (group.GroupName == "Frame (Quantitative)")
                frameResults = CreateReportResultsList(group);

            if (group.GroupName == "laser")
                laserResults = CreateReportResultsList(group);
        }

        var dsTrunk = _bpTrunk.GetInterfaceX(CoreLogicInterfaces.DATASOURCE_TRUNK.ToString()) as
                          ISupportGetInterfaceX ??
                      throw new InvalidOperationException(
                          "BeamPeekReportGenerator can't locate DataSourceTrunk");

        var connector = dsTrunk.GetInterfaceX(SharedInterfaces.CONNECTOR.ToString()) as IBeamPeekConnector ??
                        throw new InvalidOperationException(
                            "BeamPeekReportGenerator can't locate BeamPeekConnector");

        var wavelengthConfig =
            _bpTrunk.GetInterfaceX(CoreLogicInterfaces.WAVELENGTH_CONFIG.ToString()) as IWavelengthConfig ??
            throw new InvalidOperationException(
                "BeamPeekReportGenerator can't locate WavelenthConfig");

        var resultEngine = _bpTrunk.GetInterfaceX(CoreLogicInterfaces.RESULT_ENGINE.ToString()) as
                               ISupportGetInterfaceX ??
                           throw new InvalidOperationException(
                               "BeamPeekReportGenerator can't locate ResultEngine");

        var causticDataManager =
            resultEngine.GetInterfaceX(ResultEngineInterfaces.CAUSTIC_DATA_MANAGER.ToString()) as
                ICausticDataManager
            ?? throw new InvalidOperationException(
                "BeamPeekReportGenerator can't locate ICausticDataManager");

        var hardwareTrunk = _bpTrunk.GetInterfaceX(CoreLogicInterfaces.HARDWARE_TRUNK.ToString()) as
                                ISupportGetInterfaceX ??
                            throw new InvalidOperationException(
                                "BeamPeekReportGenerator can't locate HardwareTrunk");

        var hardwareDevice = hardwareTrunk.GetInterfaceX(HardwareTrunkInterfaces.DEVICE.ToString()) as IBPDevice;

        var beamwidthBasisConfig = _bpTrunk.GetInterfaceX(CoreLogicInterfaces.BEAMWIDTH_BASIS_CONFIG.ToString()) as IBeamwidthBasisConfig ?? throw new InvalidOperationException("BeamPeekReportGenerator can't locate IBeamwidthBasisConfig");

        // The measurement count is the number of caustic Z locations.
        var measurementCount = causticDataManager.ZLocations.Count;
        var wavelength = wavelengthConfig.Wavelength;
        // Uses the connected device's serial number when a device is attached; otherwise it falls
        // back to the loaded info, and a null LoadedBPInfo yields a null serial.
        var serialNumber = connector.ConnectedDevice != null
            ? connector.ConnectedDevice.SN
            : _saveLoad.LoadedBPInfo?.SN;
        
        var analysisMethod = " ";
        var beamWidthBasis = beamwidthBasisConfig.BeamwidthBasis;

        var opticalCenterX = hardwareDevice.XOffset;
        var opticalCenterY = hardwareDevice.YOffset;
        
        var wfOffset = hardwareDevice.FocalPlaneOffset;
        var modelNumber = hardwareDevice.ID;
        
        // Each graphic is converted only when present, so a failed export leaves that graphic null
        // in the report data.
        return new BeamPeekReportData(frameResults, laserResults, analysisMethod, wavelength, measurementCount,
            serialNumber, modelNumber, beamWidthBasis.ToString(), wfOffset, opticalCenterX, opticalCenterY)
        {
            CausticFitGraphic = causticDisplay?.ToBitmap(),
            ThreeDimensionalGraphic = beamDisplay3D?.ToBitmap()
        };
    }

    /// <summary>
    /// Returns an undisposed report; CreateReport owns it and disposes it after export.
    /// </summary>
    private BeamPeekReport GenerateReport(BeamPeekReportData reportData)
    {
        var report = new BeamPeekReport
        {
            // By using a List, the designer will recognize there is a set of data which we can repeat
            // across sections and subreports
            DataSource = new List<BeamPeekReportData> {reportData}
        };

        // For subreports, we didn't design them as datasets, so we want to pass in manually
        report.LaserSubreport.ReportSource = new ResultsSubreport("Laser", reportData.LaserInfo);
        report.FrameSubreport.ReportSource = new ResultsSubreport("Frame", reportData.FrameInfo);

        return report;
    }

    /// <summary>
    /// When something goes wrong, return a partial report and throw this exception so we can indicate it didn't 100% 
    /// go through. The host app should detect this and say the report was partial
    /// </summary>
    [Serializable]
    public class PartialBeamPeekReportException : PartialReportException
    {
        public PartialBeamPeekReportException(BeamPeekReportData reportData)
        {
            ReportData = reportData;
        }

        public PartialBeamPeekReportException(BeamPeekReportData reportData, string message) : base(message)
        {
            ReportData = reportData;
        }

        public PartialBeamPeekReportException(BeamPeekReportData reportData, string message, Exception innerException) :
            base(message, innerException)
        {
            ReportData = reportData;
        }

        /// <summary>
        /// Serialization constructor; it does not set ReportData, so a deserialized instance has
        /// null ReportData.
        /// </summary>
        protected PartialBeamPeekReportException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Holds the data assembled before the failure; either graphic may be null.
        /// </summary>
        public BeamPeekReportData ReportData { get; }
    }
}
