/*
 * Describes saving and loading through one status value: Save and Load take a filename, and Status
 * holds the latest BPSaveLoadStatus. ISaveLoadChange has callbacks whose names match Status,
 * SaveAvailability, LoadAvailability and LoadedBPInfo, while HasUnsavedData has none.
 */
using BeamPeek.Interfaces.Common;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    /// <summary>
    /// Covers both save and load outcomes; the first six values belong to saving, the rest to
    /// loading.
    /// </summary>
    public enum BPSaveLoadStatus {
        SaveNotAvailable,
        Saving,
        SaveSucceeded,
        SAVE_ERROR_FAILED_TO_WRITE_FRAME,
        InvalidDestination,
        SaveFailed,
        Loading,
        LoadingSucceeded,
        FileNotFound,
        LOAD_ERROR_FRAME_DOESNT_EXIST,
        FileFormatUnsupported,
        LoadNotAvailable,
        LoadingUnsupportedSetup,
        SerialNumberNotFoundInFile,
        // The UI's (005) spellings of the same states.
        Success = SaveSucceeded,
        FailedInWriting = SaveFailed,
        BadFrameData = SAVE_ERROR_FAILED_TO_WRITE_FRAME,
        FailedToCreateWriteFile = InvalidDestination,
        NotConnected = SaveNotAvailable,
        Connected = LoadingSucceeded,
        Loaded = LoadingSucceeded,
        FileLoaded = LoadingSucceeded,
        DataLoaded = LoadingSucceeded,
        BPSAVELOAD_DONE_SUCCESS = LoadingSucceeded,
        BadFrameOrData = LOAD_ERROR_FRAME_DOESNT_EXIST,
        FailedToCreateReadFile = FileNotFound,
        FailedInReading = FileFormatUnsupported,
        Run = LoadNotAvailable,
    }

    public interface IBeamPeekSaveLoad : ISupportServerChange {
        void Save(string filename);
        void Load(string filename);

        void DiscardUnsavedData();

        BPSaveLoadStatus Status { get; }
        bool SaveAvailability { get; }
        bool LoadAvailability { get; }
        bool HasUnsavedData { get; }

        IBPInfo LoadedBPInfo { get; }
    }
}
