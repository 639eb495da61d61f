/*
 * Relays the logger's change, error and name calls to events, each passing the logger as sender; a
 * call with no subscriber does nothing.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each change of the logger (the sender) as an event.
    /// </summary>
    public class LoggerRouter : SingletonRefObject, ILoggerChange
    {
        public event Void_Object LoggingChange;

        public event Void_Object LoggingErred;

        public event Void_Object LoggingNameChange;

        void ILoggerChange.LoggingChanged(object sender) => LoggingChange?.Invoke(sender);

        /// <summary>
        /// The method shares the LoggingErred name with its event, which only the explicit
        /// implementation allows, so callers must go through ILoggerChange.
        /// </summary>
        void ILoggerChange.LoggingErred(object sender) => LoggingErred?.Invoke(sender);

        void ILoggerChange.LoggingNameChanged(object sender) => LoggingNameChange?.Invoke(sender);
    }
}
