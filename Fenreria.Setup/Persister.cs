/*
 * Saves and restores a data source's setup, data state and captured frames, one file per path,
 * held in memory as a list whose first entry is the setup section and whose later entries are
 * frames. Writes reach a file only after Set has given a path, and Set also loads any file already
 * there. Adding data or frames fails until a setup section exists. Each write changes the list and
 * then serializes all of it over the file. ReadSetup reloads the file, while ReadData and
 * ReadFrame read the list as it stands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Setup
{
    /// <summary>
    /// Keeps a settings file as one binary-serialized list of states: the setup first, then the
    /// frames, and the data state with the size of the frame buffer the frames came from. Every
    /// write rewrites the file; Set reads a file that is there. A data source's own settings are
    /// kept in a file of its model and serial number in DataSourceFolder.
    /// </summary>
    public class Persister : IPersistSettings
    {
        /// <summary>
        /// These keys sit in the setup section beside the caller's entries, and ReadSetup leaves
        /// them out of what it hands back.
        /// </summary>
        private const string DataKey = "Data", FrameBufferSizeKey = "FrameBufferSize";

        private readonly ISupportGetInterfaceX _trunk;
        /// <summary>
        /// Index 0 is the setup section; indexes 1 and up are frames in the order they were
        /// written.
        /// </summary>
        private List<IPersistentStateDictionary> _states = new List<IPersistentStateDictionary>();
        private string _path;

        /// <param name="trunk">The trunk whose data-source trunk has the frame buffer the frames
        /// are written from.</param>
        public Persister(ISupportGetInterfaceX trunk)
        {
            _trunk = trunk;
        }

        /// <summary>
        /// Where the data sources' own settings are kept; by default in the user's application
        /// data.
        /// </summary>
        public string DataSourceFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fenreria", "DataSources");

        public void Set(string path)
        {
            _path = path;
            // The list is cleared before reading, so a missing file leaves nothing from the
            // previous path.
            _states = new List<IPersistentStateDictionary>();
            if (File.Exists(path))
                Read();
        }

        public void Set(IDSInfo dataSource)
        {
            Directory.CreateDirectory(DataSourceFolder);
            // Invalid file-name characters become underscores: model "M/1" and serial "7" give
            // "M_1_7.setup".
            Set(Path.Combine(DataSourceFolder, string.Join("_", $"{dataSource.ModelNumber}_{dataSource.SerialNumber}".Split(Path.GetInvalidFileNameChars())) + ".setup"));
        }

        /// <summary>
        /// This counts the entries after the setup section: four entries give three frames, and an
        /// empty list gives 0.
        /// </summary>
        public ulong NumFramesPersisted => (ulong)Math.Max(_states.Count - 1, 0);

        /// <summary>
        /// This falls back to the frame count when no size was recorded, as when no frame buffer
        /// was found while writing frames.
        /// </summary>
        public int PersistedFrameBufferSize =>
            _states.Count > 0 && _states[0].TryGetValue(FrameBufferSizeKey, out int size) ? size : (int)NumFramesPersisted;

        public PersisterStatus WriteSetup(IPersistentStateDictionary setup)
        {
            // The list starts over, so the frames and data state of an earlier file are dropped.
            _states = new List<IPersistentStateDictionary> { Section(setup) };
            return Write();
        }

        public PersisterStatus WriteData(IPersistentStateDictionary data)
        {
            // This needs a setup section from WriteSetup or from a file read by Set.
            if (_states.Count == 0)
                return PersisterStatus.FileBased_Core_GenericError;

            _states[0][DataKey] = data;
            return Write();
        }

        public PersisterStatus WriteFrame(IPersistentStateDictionary frames)
        {
            if (_states.Count == 0)
                return PersisterStatus.FileBased_Core_GenericError;

            // Each value must be a state dictionary; any other value throws on the cast.
            foreach (var frame in frames.Values)
                _states.Add((IPersistentStateDictionary)frame);
            // The frame buffer is reached through the trunk's data-source trunk; if either lookup
            // fails, the stored size is left as it was.
            var buffer = (_trunk?.GetInterfaceX(DataSourceInterfaces.ISupportInterfaceX.ToString()) as ISupportGetInterfaceX)?.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as IFrameBuffer;
            if (buffer != null)
                _states[0][FrameBufferSizeKey] = buffer.NumFrames;
            return Write();
        }

        public PersisterStatus ReadSetup(IPersistentStateDictionary setup)
        {
            // This loads the file again, replacing the list in memory; a missing, unreadable or
            // empty file gives an error.
            if (!Read())
                return PersisterStatus.FileBased_Core_GenericError;

            foreach (var entry in _states[0].Where(e => e.Key != DataKey && e.Key != FrameBufferSizeKey))
                setup[entry.Key] = entry.Value;
            return PersisterStatus.Success;
        }

        public PersisterStatus ReadData(IPersistentStateDictionary data)
        {
            if (_states.Count == 0 || !_states[0].TryGetValue(DataKey, out IPersistentStateDictionary stored))
                return PersisterStatus.FileBased_Core_GenericError;

            foreach (var entry in stored)
                data[entry.Key] = entry.Value;
            return PersisterStatus.Success;
        }

        public PersisterStatus ReadFrame(ulong frameNum, IPersistentStateDictionary frame)
        {
            // Frame numbers start at 1 because index 0 is the setup section: with three entries,
            // only 1 and 2 are valid.
            if (frameNum == 0 || frameNum >= (ulong)_states.Count)
                return PersisterStatus.FileBased_Core_GenericError;

            foreach (var entry in _states[(int)frameNum])
                frame[entry.Key] = entry.Value;
            return PersisterStatus.Success;
        }

        /// <summary>
        /// A copy, so the caller's later changes stay out of the file.
        /// </summary>
        private static IPersistentStateDictionary Section(IPersistentStateDictionary state)
        {
            var section = new PersistentStateDictionary();
            foreach (var entry in state)
                section[entry.Key] = entry.Value;
            return section;
        }

        private bool Read()
        {
            try
            {
                using (var stream = File.OpenRead(_path))
                    _states = (List<IPersistentStateDictionary>)new BinaryFormatter().Deserialize(stream);
                // A file holding an empty list counts as a failed read.
                return _states.Count > 0;
            }
            catch (Exception e)
            {
                Trace.TraceError("Reading {0} failed: {1}", _path, e.Message);
                // Any failure, including no path being set, leaves an empty list, so writing data
                // or frames fails until WriteSetup.
                _states = new List<IPersistentStateDictionary>();
                return false;
            }
        }

        private PersisterStatus Write()
        {
            try
            {
                // This creates the file or overwrites it whole.
                using (var stream = File.Create(_path))
                    new BinaryFormatter().Serialize(stream, _states);
                return PersisterStatus.Success;
            }
            catch (Exception e)
            {
                Trace.TraceError("Writing {0} failed: {1}", _path, e.Message);
                // The list in memory keeps the change even though the file was not written.
                return PersisterStatus.FileBased_Core_GenericError;
            }
        }
    }
}
