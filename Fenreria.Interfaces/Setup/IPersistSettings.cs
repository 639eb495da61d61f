using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// A settings file: one setup state, a data state, then any number of frame states in the
    /// order written.
    /// </summary>
    public interface IPersistSettings
    {
        /// <summary>
        /// The file the next calls write or read; a file that is there is read at once.
        /// </summary>
        void Set(string path);

        /// <summary>
        /// The file of the data source's own settings.
        /// </summary>
        void Set(IDSInfo dataSource);

        /// <summary>
        /// Starts the file anew with this setup.
        /// </summary>
        PersisterStatus WriteSetup(IPersistentStateDictionary setup);

        /// <summary>
        /// Adds each value of the dictionary (a frame's state) after the frames written so far.
        /// </summary>
        PersisterStatus WriteFrame(IPersistentStateDictionary frames);

        /// <summary>
        /// Replaces the data state, which goes with the frames.
        /// </summary>
        PersisterStatus WriteData(IPersistentStateDictionary data);

        /// <summary>
        /// Reads the file and copies its setup into the dictionary.
        /// </summary>
        PersisterStatus ReadSetup(IPersistentStateDictionary setup);

        /// <summary>
        /// Copies the file's data state into the dictionary.
        /// </summary>
        PersisterStatus ReadData(IPersistentStateDictionary data);

        /// <summary>
        /// The frames in the file last read.
        /// </summary>
        ulong NumFramesPersisted { get; }

        /// <summary>
        /// The size of the frame buffer the frames were written from.
        /// </summary>
        int PersistedFrameBufferSize { get; }

        /// <summary>
        /// Copies the state of frame frameNum (from 1) into the dictionary.
        /// </summary>
        PersisterStatus ReadFrame(ulong frameNum, IPersistentStateDictionary frame);
    }
}
