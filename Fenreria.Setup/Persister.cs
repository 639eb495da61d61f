using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Setup
{
    /// <summary>
    /// Keeps a settings file as one binary-serialized list of states: the setup first, then the
    /// frames. Every write rewrites the file; a read loads the whole file.
    /// </summary>
    public class Persister : IPersistSettings
    {
        private List<IPersistentStateDictionary> _states = new List<IPersistentStateDictionary>();
        private string _path;

        /// <param name="trunk">The trunk whose states are written.</param>
        public Persister(ISupportGetInterfaceX trunk)
        {
        }

        public void Set(string path)
        {
            _path = path;
            _states = new List<IPersistentStateDictionary>();
        }

        public ulong NumFramesPersisted => (ulong)Math.Max(_states.Count - 1, 0);

        public PersisterStatus WriteSetup(IPersistentStateDictionary setup)
        {
            _states = new List<IPersistentStateDictionary> { setup };
            return Write();
        }

        public PersisterStatus WriteFrame(IPersistentStateDictionary frames)
        {
            if (_states.Count == 0)
                return PersisterStatus.FileBased_Core_GenericError;

            foreach (var frame in frames.Values)
                _states.Add((IPersistentStateDictionary)frame);
            return Write();
        }

        public PersisterStatus ReadSetup(IPersistentStateDictionary setup)
        {
            try
            {
                using (var stream = File.OpenRead(_path))
                    _states = (List<IPersistentStateDictionary>)new BinaryFormatter().Deserialize(stream);
            }
            catch (Exception e)
            {
                Trace.TraceError("Reading {0} failed: {1}", _path, e.Message);
                _states = new List<IPersistentStateDictionary>();
                return PersisterStatus.FileBased_Core_GenericError;
            }

            return Copy(0, setup);
        }

        public PersisterStatus ReadFrame(ulong frameNum, IPersistentStateDictionary frame)
        {
            return frameNum == 0 ? PersisterStatus.FileBased_Core_GenericError : Copy((int)frameNum, frame);
        }

        private PersisterStatus Copy(int index, IPersistentStateDictionary target)
        {
            if (index >= _states.Count)
                return PersisterStatus.FileBased_Core_GenericError;

            foreach (var entry in _states[index])
                target[entry.Key] = entry.Value;
            return PersisterStatus.Success;
        }

        private PersisterStatus Write()
        {
            try
            {
                using (var stream = File.Create(_path))
                    new BinaryFormatter().Serialize(stream, _states);
                return PersisterStatus.Success;
            }
            catch (Exception e)
            {
                Trace.TraceError("Writing {0} failed: {1}", _path, e.Message);
                return PersisterStatus.FileBased_Core_GenericError;
            }
        }
    }
}
