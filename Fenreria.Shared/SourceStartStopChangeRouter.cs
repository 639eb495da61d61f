/*
 * Relays start/stop status changes with their sender, and source errors with the exception itself;
 * a call with no subscriber does nothing.
 */
using System;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// Raises each start/stop status change as an event.
    /// </summary>
    public class SourceStartStopChangeRouter : SingletonRefObject, ISourceStartStopChange
    {
        public event Void_Object SourceStatusChange;

        public event Action<Exception> SourceErrorChange;

        public void SourceStatusChanged(object sender) => SourceStatusChange?.Invoke(sender);

        /// <summary>
        /// The exception is handed to the subscribers, not thrown.
        /// </summary>
        public void SourceError(Exception error) => SourceErrorChange?.Invoke(error);
    }
}
