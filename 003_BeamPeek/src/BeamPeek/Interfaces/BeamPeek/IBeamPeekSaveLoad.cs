using BeamPeek.Interfaces.Common;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    /// <summary>
    /// Covers both save and load outcomes; the SAVE_ and LOAD_ prefixes mark which side each value
    /// belongs to.
    /// </summary>
    public enum BPSaveLoadStatus {
        SAVE_UNAVAILABLE,
        SAVING,
        SAVE_SUCCESS,
        SAVE_ERROR_FAILED_TO_WRITE_FRAME,
        SAVE_ERROR_INVALID_PATH,
        SAVE_PERSISTENCE_ERROR,
        LOADING,
        LOAD_SUCCESS,
        LOAD_ERROR_FILE_DOESNT_EXIST,
        LOAD_ERROR_FRAME_DOESNT_EXIST,
        LOAD_PERSISTENCE_ERROR,
        LOAD_UNAVAILABLE,
        LOAD_ERROR_INCORRECT_APPLICATION_OR_VERSION,
        LOAD_ERROR_UNKNOWN_DEVICE_INFO
    }

    /// <summary>
    /// Status together with the two availability flags describe the save/load state; HasUnsavedData
    /// can be checked before DiscardUnsavedData.
    /// </summary>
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
