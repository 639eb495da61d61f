using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// A settings file: one setup state, then any number of frame states in the order written.
    /// </summary>
    public interface IPersistSettings
    {
        /// <summary>
        /// The file the next calls write or read.
        /// </summary>
        void Set(string path);

        /// <summary>
        /// Starts the file anew with this setup.
        /// </summary>
        PersisterStatus WriteSetup(IPersistentStateDictionary setup);

        /// <summary>
        /// Adds each value of the dictionary (a frame's state) after the frames written so far.
        /// </summary>
        PersisterStatus WriteFrame(IPersistentStateDictionary frames);

        /// <summary>
        /// Reads the file and copies its setup into the dictionary.
        /// </summary>
        PersisterStatus ReadSetup(IPersistentStateDictionary setup);

        /// <summary>
        /// The frames in the file last read.
        /// </summary>
        ulong NumFramesPersisted { get; }

        /// <summary>
        /// Copies the state of frame frameNum (from 1) into the dictionary.
        /// </summary>
        PersisterStatus ReadFrame(ulong frameNum, IPersistentStateDictionary frame);
    }
}
