using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Raises the start and the finish of the processing of a frame as events; the monitor is the sender.
    /// </summary>
    public class ResultProcessingChangeRouter : MarshalByRefObject, IResultProcessingChange
    {
        public event Void_Object ProcessingStart;

        public event Void_Object ProcessingFinish;

        void IResultProcessingChange.ProcessingStarted(object sender) => ProcessingStart?.Invoke(sender);

        void IResultProcessingChange.ProcessingFinished(object sender) => ProcessingFinish?.Invoke(sender);
    }
}
