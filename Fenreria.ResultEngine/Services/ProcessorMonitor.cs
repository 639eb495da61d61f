using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// Tells its listeners when the engine starts and finishes computing a frame.
    /// </summary>
    public class ProcessorMonitor : MarshalByRefObject, IMonitorProcesses
    {
        private readonly ServerChangeCollection<IResultProcessingChange> _callbacks = new ServerChangeCollection<IResultProcessingChange>(nameof(ProcessorMonitor));

        public void Started()
        {
            _callbacks.CallAll(cb => cb.ProcessingStarted(this));
        }

        public void Finished()
        {
            _callbacks.CallAll(cb => cb.ProcessingFinished(this));
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IResultProcessingChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IResultProcessingChange);
        }

        /// <summary>
        /// Nothing is in process between frames, so there is nothing to send.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
        }
    }
}
