/*
 * Keeps a map from each caustic z-location to the frame-buffer slot that holds its frame, and
 * raises change notifications to ICausticDataChanged listeners. AddCausticData tags the captured
 * candidate frame with its z-location and records the buffer's current frame number.
 * SelectCausticData recomputes one stored frame through the frame computer manager.
 * ReloadCausticData rebuilds the map by scanning every buffer frame for z metadata and recomputing
 * each match. A reload runs when the wavelength setting changes, or on a settings distribution
 * once a beam-width-basis change has been seen. The capture and frame computer manager are
 * resolved on first use, while the trunk and buffer are resolved in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;

namespace BeamPeek.ResultEngine
{
    public class CausticDataManager : ICausticDataManager
    {
        /// <summary>
        /// Only listeners that implement ICausticDataChanged get in here; AddCallback rejects any
        /// other type.
        /// </summary>
        private readonly ServerChangeCollection<ICausticDataChanged> _callbacks = new ServerChangeCollection<ICausticDataChanged>();

        /// <summary>
        /// Keys are matched by exact double equality, and values are the buffer's 1-based frame
        /// numbers. For example, adding z = 2.5 while CurrentFrameNum is 3 stores 2.5 → 3.
        /// </summary>
        private readonly Dictionary<double, int> _zLocationToBufferPosition = new Dictionary<double, int>();

        /// <summary>
        /// Backing field for LoadingData. While it is true, ReloadCausticData returns at once, so a
        /// reload cannot start inside another reload.
        /// </summary>
        private bool _loadingData;

        private readonly ISupportGetInterfaceX _resultEngine;
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly IFrameBuffer _frameBuffer;
        private IFrameCapture _capture;
        private ICalculationSettingsContainer _programmableSettingsContainer;
        private IManageProgrammableSettings _programableSettingsManager;
        private IManageFrameComputers _fcm;
        /// <summary>
        /// Set by the beam-width-basis router and read in OnSettingsDistributed. Nothing in this
        /// class resets it, so once set, every later distribution reloads.
        /// </summary>
        private bool _settingsChange;
        /// <summary>
        /// Builds a new sorted snapshot on each read. Keys {3.0, 1.0} come back as [1.0, 3.0].
        /// </summary>
        public IReadOnlyList<double> ZLocations => _zLocationToBufferPosition.Keys.OrderBy(x => x).ToList().AsReadOnly();

        /// <summary>
        /// Throws if the engine, the data source trunk or the frame buffer is missing.
        /// AttachSettingsContainer then also resets the buffer to a single frame.
        /// </summary>
        public CausticDataManager(ISupportGetInterfaceX resultEngine)
        {
            _resultEngine = resultEngine ?? throw new ArgumentNullException("CausticDataManager failed to get result engine");
            _dsTrunk = resultEngine.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX ?? throw new InvalidOperationException("CausticDataManager can't locate data source trunk");
            _frameBuffer = _dsTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer ?? throw new InvalidOperationException("CausticDataManager can't locate IFrameBuffer");
            AttachSettingsContainer();
        }

        public bool LoadingData
        {
            get { return _loadingData; }
            // Listeners hear LoadingDataChanged only on a real transition, so setting the same
            // value twice raises one event.
            private set
            {
                if (_loadingData == value)
                {
                    return;
                }
                _loadingData = value;
                _callbacks.CallAll(cb => { cb.LoadingDataChanged(this); });
            }
        }

        /// <summary>
        /// Does nothing unless the capture is in the Captured state and this z is not yet recorded.
        /// Otherwise it write-protects the current frame and grows the buffer by one frame before
        /// tagging the candidate.
        /// </summary>
        public void AddCausticData(double zLocation)
        {
            if (Capture.Status != FrameCaptureStatus.Captured || CausticDataHasZLocation(zLocation))
            {
                return;
            }

            _frameBuffer.WriteProtectOn = true;
            _frameBuffer.NumFrames += 1;
            var frameMetadata = Capture.FrameCandidate as IFrameMetadata;
            double tempZLocation;
            // A candidate that already carries a z-location is not tagged again and is not added
            // to the map.
            if (frameMetadata.TryGetMetadata(Fenreria.Shared.FrameMetadataKeys.ZLocation, out tempZLocation))
            {
                return;
            }
            frameMetadata.SetMetadata(Fenreria.Shared.FrameMetadataKeys.ZLocation, zLocation);
            // The current buffer frame number becomes this z's slot. The earlier duplicate check
            // keeps Dictionary.Add from throwing here.
            _zLocationToBufferPosition.Add(zLocation, _frameBuffer.CurrentFrameNum);
            _callbacks.CallAll(cb => cb?.CausticPointsChanged(this));
        }

        /// <summary>
        /// Lifts write protection on all frames, shrinks the buffer to one frame and empties the
        /// map. It also clears frame 1's metadata so that a later reload finds no z-location there.
        /// </summary>
        public void ClearCausticData()
        {
            _frameBuffer.WriteProtectAllOn = false;
            _frameBuffer.NumFrames = 1;
            _zLocationToBufferPosition.Clear();

            var frameMetadata = _frameBuffer.GetFrame(1) as IFrameMetadata;
            frameMetadata.ClearMetadata();
            _callbacks.CallAll(cb => cb?.CausticPointsChanged(this));
        }

        /// <summary>
        /// Returns false for an unknown z, which must match a stored key exactly. Otherwise it
        /// recomputes the frame at that z's buffer slot.
        /// </summary>
        public bool SelectCausticData(double zLocation)
        {

            if (!_zLocationToBufferPosition.ContainsKey(zLocation))
            {
                return false;
            }
            FrameComputerManager.ComputeFrame(_frameBuffer.GetFrame(_zLocationToBufferPosition[zLocation]));
            return true;
        }

        private bool CausticDataHasZLocation(double zLocaton)
        {
            return _zLocationToBufferPosition.ContainsKey(zLocaton);
        }

        /// <summary>
        /// Skipped while a reload is running, or when the buffer holds one frame or fewer. The
        /// LoadingData flag brackets the scan so that listeners see it start and end.
        /// </summary>
        public void ReloadCausticData()
        {
            if (LoadingData || _frameBuffer.NumFrames <= 1)
            {
                return;
            }
            LoadingData = true;

            _zLocationToBufferPosition.Clear();
            // Buffer frames are numbered from 1, so the loop runs to NumFrames inclusive.
            for (int i = 1; i <= _frameBuffer.NumFrames; i++)
            {
                var frame = _frameBuffer.GetFrame(i);
                // Frames without z metadata are skipped. Each tagged frame is recomputed under the
                // current settings and then mapped.
                if (frame is IFrameMetadata metadata && metadata.TryGetMetadata(FrameMetadataKeys.ZLocation, out double zLocation))
                {
                    FrameComputerManager.ComputeFrame(frame);
                    // Every tagged frame needs a distinct z, since Dictionary.Add throws on a
                    // duplicate key.
                    _zLocationToBufferPosition.Add(zLocation, i);
                    // Listeners are notified once per point restored, not once per reload.
                    _callbacks.CallAll(cb => cb?.CausticPointsChanged(this));
                }
            }
            LoadingData = false;
        }

        public bool AddCallback(IServerChange callback)
        {
            return callback is ICausticDataChanged cb && _callbacks.AddCallback(cb);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return callback is ICausticDataChanged cb && _callbacks.RemoveCallback(cb);
        }

        /// <summary>
        /// Pushes the current points to one listener only. Callbacks of other types are ignored
        /// silently.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is ICausticDataChanged cb)
            {
                cb.CausticPointsChanged(this);
            }
        }

        /// <summary>
        /// Resolves both settings services, throwing if either is missing. It routes a
        /// beam-width-basis change into the _settingsChange flag and a settings distribution into
        /// OnSettingsDistributed.
        /// </summary>
        private void AttachSettingsContainer()
        {
            _programmableSettingsContainer = _resultEngine.GetInterfaceX("RESULT_SETTINGS_CONTAINER") as ICalculationSettingsContainer ?? throw new InvalidOperationException("CausticDataManager can't locate ICalculationSettingsContainer");
            _programableSettingsManager = _resultEngine.GetInterfaceX("RESULT_SETTINGS") as IManageProgrammableSettings ?? throw new InvalidOperationException("CausticDataManager can't locate IManageProgrammableSettings");
            ProgrammableCalculationChangeRouter router = new ProgrammableCalculationChangeRouter();
            router.BeamWidthBasisSettingsChange += o => _settingsChange = true;
            router.SettingsDistribute += OnSettingsDistributed;
            _programableSettingsManager.AddCallback(router);

            // Starts each manager with a one-frame buffer and loading off. The field is set
            // directly here, so no LoadingDataChanged event is raised.
            _frameBuffer.NumFrames = 1;
            _loadingData = false;

            // A wavelength change reloads at once; other settings keys are ignored here.
            _programmableSettingsContainer.SettingChanged += (object sender, CalculationSettingChangeEventArgs args) =>
            {
                if (args.Key == ReservedProgrammableSettings.WAVELENGTH)
                {
                    ReloadCausticData();
                }
            };
        }

        private void OnSettingsDistributed()
        {
            if (_settingsChange)
            {
                ReloadCausticData();
            }
        }

        /// <summary>
        /// Fetched from the trunk on first use, then cached. Throws InvalidOperationException if
        /// the trunk cannot supply it.
        /// </summary>
        private IManageFrameComputers FrameComputerManager => _fcm ?? (_fcm = _dsTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputers ?? throw new InvalidOperationException(nameof(IManageFrameComputers)));

        /// <summary>
        /// Resolved through the result engine rather than the trunk, and only on first use.
        /// </summary>
        private IFrameCapture Capture => _capture ?? (_capture = _resultEngine.GetInterfaceX("FRAME_CAPTURE") as IFrameCapture ?? throw new InvalidOperationException("FrameCapture"));
    }
}
