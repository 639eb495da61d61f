/*
 * Coordinates saving and loading of a BeamPeek session. Save writes the trunk's state and every
 * frame that has data to a file through the persister, and Load restores them, rebuilds the frame
 * buffer and reloads caustic data. Save and Load are gated by availability flags that follow the
 * run manager's status, which the constructor subscribes to. Each outcome is reported through
 * Status. Changes to Status, the availability flags and LoadedBPInfo are pushed to registered
 * ISaveLoadChange callbacks. The persister is pointed at a file with Set before each write or read
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeekCommon;
using BeamPeekCommon.Routers;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek
{

    public class BeamPeekSaveLoad : IBeamPeekSaveLoad, ISupportServerChange
    {
        private readonly ICausticDataManager _causticDataManager;
        private readonly IPersistSettings _persistSettings;
        private readonly IFrameBuffer _frameBuffer;
        private readonly IBeamPeekConnector _connector;

        private bool _saveAvailability;
        private bool _loadAvailability;
        private IBPInfo _loadedBPInfo;
        private BPSaveLoadStatus _status;
        /// <summary>
        /// Listeners notified by the property setters; AddCallback casts to ISaveLoadChange before
        /// storing, so only that kind of listener is held here.
        /// </summary>
        private readonly ServerChangeCollection<ISaveLoadChange> _callbacks = new(); 
        /// <summary>
        /// Its name, through nameof, is the key under which the persisted format version is looked
        /// up on load; the field's value itself is not read in this class.
        /// </summary>
        private System.Version StateVersion = new System.Version(1, 0, 0, 0);
        private Version AppVersion = new Version();
        /// <summary>
        /// Kept so Save and Load can cast it to IPersistent to read and restore the whole setup
        /// state.
        /// </summary>
        private ISupportGetInterfaceX _bptrunk;

        public BeamPeekSaveLoad(ISupportGetInterfaceX trunk)
        {
            if (trunk == null)
                throw new InvalidOperationException("BeamPeekSaveLoad failed to get BeamPeek trunk");
            _bptrunk = trunk;
            
            // Every dependency is resolved by key name, and the constructor throws as soon as a
            // required interface is missing.
            var resultEngine = (trunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX) ??
                               throw new InvalidOperationException("BeamPeekSaveLoad failed to get result engine");
            _causticDataManager = (resultEngine.GetInterfaceX("CAUSTIC_DATA_MANAGER") as ICausticDataManager) ??
                                  throw new InvalidOperationException("resultEngine failed to get ICausticDataManager");

            var runManager = (resultEngine.GetInterfaceX("RUN_MANAGER") as IBeamPeekRunManager) ??
                            throw new InvalidOperationException("resultEngine failed to get IBeamPeekRunManager");

            _persistSettings = (trunk.GetInterfaceX("PERSISTER") as IPersistSettings) ??
                               throw new InvalidOperationException("BeamPeekSaveLoad failed to get IPersistSettings");
            if (!(trunk.GetInterfaceX("DATASOURCE_TRUNK") is ISupportGetInterfaceX dsTrunk))
                throw new InvalidOperationException("BeamPeekSaveLoad failed to get DS Trunk");
            _frameBuffer = dsTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer;
            _connector = (dsTrunk.GetInterfaceX("CONNECTOR") as IBeamPeekConnector) ??
                         throw new InvalidOperationException("BeamPeekSaveLoad failed to get IBeamPeekConnector");

            // The router forwards run status changes to OnRunStatusChange; subscribing here is
            // what keeps the save and load availability flags current.
            var router = new BeamPeekRunManagerRouter();
            router.RunStatusChange += OnRunStatusChange;
            if (!runManager.AddCallback(router))
                throw new InvalidOperationException("BeamPeekSaveLoad could not add call back to IBeamPeekRunManager");
            // The flag is reset before the refresh, so a Busy status delivered by that refresh can
            // still set it.
            HasUnsavedData = false;
            runManager.EventRefresh(router);
        }

        /// <summary>
        /// Maps run status to the session flags: Busy marks data as unsaved and Ready clears it,
        /// while other states leave it as is. Saving is only possible once a run is Finished, and
        /// loading at any time except while Busy. Example: Busy gives save false and load false;
        /// Finished gives save true and load true.
        /// </summary>
        private void OnRunStatusChange(object sender)
        {
            var runManger = sender as IBeamPeekRunManager;
            if (runManger == null)
                throw new InvalidOperationException("Sender must be a IBeamPeekRunManager");

            if (runManger.Status == RunStatus.Busy)
                HasUnsavedData = true;
            if (runManger.Status == RunStatus.Ready)
                HasUnsavedData = false;
            SaveAvailability = runManger.Status == RunStatus.Finished;
            LoadAvailability = runManger.Status != RunStatus.Busy;
        }

        #region Public Interface
        public BPSaveLoadStatus Status
        {
            get { return _status;}
            // Listeners are notified only on an actual change, so setting the same status twice in
            // a row, for example two failed saves, sends one notification.
            private set
            {
                if (_status == value)
                    return;
                _status = value;
                _callbacks.CallAll(f => f.SaveLoadStatusChanged(this));
            }
        }
        public bool HasUnsavedData { get; private set; }
        public bool SaveAvailability
        {
            get { return _saveAvailability;}
            private set
            {
                if (_saveAvailability == value) return;
                _saveAvailability = value;
                _callbacks.CallAll(f => f.SaveAvailabilityChanged(this));
            }
        }

        public bool LoadAvailability
        {
            get { return _loadAvailability; }
            private set
            {
                if (_loadAvailability == value) return;
                _loadAvailability = value;
                _callbacks.CallAll(f => f.LoadAvailabilityChanged(this));
            }
        }

        public IBPInfo LoadedBPInfo
        {
            get => _loadedBPInfo;
            // Unlike the other setters this one notifies on every assignment, even when the same
            // value or null is set again.
            private set
            {
                _loadedBPInfo = value;
                _callbacks.CallAll(f => f.LoadBPInfoChanged(this));
            }
        }
        /// <summary>
        /// Checks run in order, availability and then path, and each failure only sets a status and
        /// returns. The setup is written first, then the frames; a failed write stops there with
        /// SaveFailed, leaving what was already written. HasUnsavedData is only cleared after every
        /// write succeeds.
        /// </summary>
        public void Save(string filePath)
        {
            if (!SaveAvailability)
            {
                Status = BPSaveLoadStatus.SaveNotAvailable;
                return;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                Status = BPSaveLoadStatus.InvalidDestination;
                return;
            }
             
            Status = BPSaveLoadStatus.Saving;

            _persistSettings.Set(filePath);
            
            var err = _persistSettings.WriteSetup(((IPersistent)_bptrunk).GetState());

            if (err != PersisterStatus.Success)
            {
                Status = BPSaveLoadStatus.SaveFailed;
                return;
            }
            
            // Frames are numbered from 1; only frames that have data and a ZLocation entry are
            // saved, each paired with its z position.
            var framesToWrite = new List<(double, int)>();
            for (int f = 1; f <= _frameBuffer.NumFrames; f++)
            {
                IFrame frame = _frameBuffer.GetFrame(f);

                if (frame.HasData &&
                    ((IFrameMetadata)frame).TryGetMetadata(FrameMetadataKeys.ZLocation, out double zLocation))
                {
                    framesToWrite.Add((zLocation, f));
                }
            }
            // Tuples sort by z first and frame number second. Example: frame 1 at z 5.0, frame 2
            // without data and frame 3 at z 2.0 give [(2.0, 3), (5.0, 1)].
            framesToWrite.Sort();

            // Each frame goes out in its own dictionary keyed by its 1-based rank in z order, so
            // in the example frame 3 is written as "1" and frame 1 as "2"; the buffer numbers
            // themselves are not stored.
            int index = 1;
            foreach (var t in framesToWrite)
            {
                IFrame temp = _frameBuffer.GetFrame(t.Item2);
                var ixPersistentStateDictionary = new PersistentStateDictionary
                {
                    {
                        index.ToString(), ((IPersistent)temp).GetState()
                    }
                };
                err = _persistSettings.WriteFrame(ixPersistentStateDictionary);
                if (err != PersisterStatus.Success)
                {
                    Status = BPSaveLoadStatus.SaveFailed;
                    return;
                }
                index++;
            }
            
            Status = BPSaveLoadStatus.SaveSucceeded;
            
            HasUnsavedData = false;
        }
        
        /// <summary>
        /// Points the persister at the file and reads the setup into a fresh dictionary. On a
        /// failed read it sets FileFormatUnsupported and still returns the dictionary; Load detects
        /// the failure by Status no longer being Loading. Being virtual, it can be overridden to
        /// supply state without a file.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual IPersistentStateDictionary GetSavedState(string file)
        {
            _persistSettings.Set(file);

            var savedState = new PersistentStateDictionary();
            var statesForSetupStatus = _persistSettings.ReadSetup(savedState);
            if (statesForSetupStatus != PersisterStatus.Success)
            {
                Status = BPSaveLoadStatus.FileFormatUnsupported;
            }

            return savedState;
        }

        /// <summary>
        /// Reads the ApplicationName entry as a typed value first, then falls back to parsing its
        /// text by enum name. A missing key, empty text or an unknown name gives Undefined; for
        /// example, the text "BeamPeek" parses to ApplicationTypes.BeamPeek.
        /// </summary>
        private static ApplicationTypes ExtractApplicationType(IPersistentStateDictionary settings)
        {
            var applicationType = ApplicationTypes.Undefined;

            var appTypeName = "ApplicationName";
            if (settings.ContainsKey(appTypeName))
            {
                if (!settings.TryGetValue(appTypeName, out applicationType))
                {
                    var applicationTypeText = settings[appTypeName] as string;
                    if (string.IsNullOrEmpty(applicationTypeText) || 
                        !Enum.TryParse(settings[appTypeName] as string, out applicationType))
                    {
                        applicationType = ApplicationTypes.Undefined;
                    }
                }
            }
            return applicationType;
        }

        #nullable enable
        /// <summary>
        /// The lookup key is the text "StateVersion". A stored Version is used as is and a string
        /// is parsed, for example "1.2" to 1.2; anything else, including a missing entry, counts as
        /// 1.0.
        /// </summary>
        private static Version ExtractPersistenceVersion(IPersistentStateDictionary settings)
        {
            if (settings.TryGetValue(nameof(StateVersion), out Version v))
            {
                return v;
            }
            if (settings.TryGetValue(nameof(StateVersion), out string s) && Version.TryParse(s, out var f))
            {
                return f;
            }
            
            return new Version(1, 0);
        }
        #nullable disable

        /// <summary>
        /// Only a BeamPeek file is accepted, and only when the running application is BeamPeek;
        /// every other pairing, including Undefined, is rejected.
        /// </summary>
        private bool SettingsAreValidForApplicationType(ApplicationTypes actualType, ApplicationTypes persistedType)
        {
            bool acceptablePersistedType = false;
            if (actualType == ApplicationTypes.BeamPeek)
            {
                acceptablePersistedType = persistedType == ApplicationTypes.BeamPeek;
            }
            else
            {
                acceptablePersistedType = false;
            }

            return acceptablePersistedType;
        }

        public ApplicationTypes PersistedAppType { get; private set; }
        
        /// <summary>
        /// Availability and the file's existence are checked before anything is changed. Once
        /// caustic data has been cleared, an early return for an unreadable or incompatible file
        /// leaves it cleared, with Status showing the reason.
        /// </summary>
        public void Load( string filePath)
        {
            if (!LoadAvailability)
            {
                Status = BPSaveLoadStatus.LoadNotAvailable;
                return;
            }

            if (string.IsNullOrEmpty(filePath) || !new FileInfo(filePath).Exists)
            {
                Status = BPSaveLoadStatus.FileNotFound;
                return;
            }
            
            Status = BPSaveLoadStatus.Loading;
             _causticDataManager.ClearCausticData();

            var statesForSetup = GetSavedState(filePath);
            // GetSavedState reports a failed read only through Status, so any value other than
            // Loading here means the read failed.
            if (Status != BPSaveLoadStatus.Loading)
            {
                return;
            }
            
            PersistedAppType = ExtractApplicationType(statesForSetup);
            var persistedVersion = ExtractPersistenceVersion(statesForSetup);
            // A file is compatible when its application type matches and its format version is no
            // newer than the running file version; for example, 1.0 loads under 2.3, while 3.0
            // does not.
            bool settingsCompatible =
                this.SettingsAreValidForApplicationType(
                    EvsaLixApplication.FindApplicationInfo().ApplicationType, PersistedAppType) && 
                persistedVersion <= EvsaLixApplication.FindApplicationInfo().VersionInfo.FileVersion;
            if (!settingsCompatible)
            {
                Status = BPSaveLoadStatus.LoadingUnsupportedSetup;
                return;
            }
            
            ((_bptrunk as IPersistent)!).SetState(statesForSetup);
            
            // The buffer is resized to the persisted count first, so frames 1 to that count exist
            // before GetFrame fetches them.
            var numFramesPersisted = _persistSettings.NumFramesPersisted;
            _frameBuffer.NumFrames = (int)_persistSettings.NumFramesPersisted;
            
            // read in frames
            for (var frameNum = 1UL; frameNum <= numFramesPersisted; frameNum++)
            {
                // Frames are restored in the order they were saved, so restored frame numbers
                // follow the saved z order rather than the buffer numbers at save time.
                var frame = _frameBuffer.GetFrame((int)frameNum);
                var framePersistedState = new PersistentStateDictionary();
                
                // A failed frame read stops the load, leaving the earlier frames already restored.
                if (_persistSettings.ReadFrame(frameNum, framePersistedState) != PersisterStatus.Success)
                {
                    Status = BPSaveLoadStatus.FileFormatUnsupported;
                    return;
                }
                ((IPersistent)frame).SetState(framePersistedState);
            }

            if (_connector.ConnectedDevice != null)
            {
                _connector.Connect(null);
            }

            // If the file holds no device info, LoadedBPInfo becomes null and listeners see
            // SerialNumberNotFoundInFile before the final LoadingSucceeded.
            LoadedBPInfo = ExtractLoadedBPInfo(statesForSetup);

            _causticDataManager.ReloadCausticData();

            // A loaded session can be saved again right away, whatever the run status.
            SaveAvailability = true;
            HasUnsavedData = false;
            Status = BPSaveLoadStatus.LoadingSucceeded;
        }

        /// <summary>
        /// Walks DATA_SOURCE_MANAGER, then BP_CONNECTOR, then the serial number and id entries; the
        /// info built from them has no port. A missing key anywhere along the path sets
        /// SerialNumberNotFoundInFile and returns null.
        /// </summary>
        private IBPInfo ExtractLoadedBPInfo(IPersistentStateDictionary statesForSetup)
        {
            if (statesForSetup.ContainsKey("DATA_SOURCE_MANAGER"))
            {
                var dsmDict = statesForSetup["DATA_SOURCE_MANAGER"] as IPersistentStateDictionary;
                if (dsmDict.ContainsKey("BP_CONNECTOR"))
                {
                    var connectorDict = dsmDict["BP_CONNECTOR"] as IPersistentStateDictionary;
                    if (connectorDict.ContainsKey("BP_DEVICE_SN") &&
                        connectorDict.ContainsKey("BP_DEVICE_ID"))
                    {
                        var serNum = connectorDict["BP_DEVICE_SN"] as string;
                        var id = connectorDict["BP_DEVICE_ID"] as string;

                        return new BPInfo(port: null, serNum, id, false);
                    }
                }
            }
            Status = BPSaveLoadStatus.SerialNumberNotFoundInFile;
            return null;
        }
        /// <summary>
        /// Clears the caustic data and marks the session as neither unsaved nor saveable; load
        /// availability is left to the run status.
        /// </summary>
        public void DiscardUnsavedData()
        {
            _causticDataManager.ClearCausticData();
            
            HasUnsavedData = false;
            SaveAvailability = false;
        }
        #endregion

        #region Callback Support Functions

        /// <summary>
        /// The argument is cast to ISaveLoadChange before being stored, since only that interface
        /// receives the notifications.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ISaveLoadChange);
        }
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ISaveLoadChange);
        }
        /// <summary>
        /// Pushes all four current values to one listener, for example right after it registers;
        /// unlike AddCallback, a listener of the wrong type makes this throw.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var refreshable = callback as ISaveLoadChange;
            if (refreshable == null)
                throw new InvalidOperationException("Incorrect router type passed to BeamPeekSaveLoad event refresh");
            refreshable.SaveLoadStatusChanged(this);
            refreshable.SaveAvailabilityChanged(this);
            refreshable.LoadAvailabilityChanged(this);
            refreshable.LoadBPInfoChanged(this);
        }
        #endregion
    }
}
