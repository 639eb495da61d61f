using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each change and update of the logger's subscription (the sender) as an event.
    /// </summary>
    public class LoggerSubscriptionRouter : SingletonRefObject, ILoggerSubscriptionChange
    {
        public event Void_Object LogSubscriptionChange;

        public event Void_Object LogSubscriptionUpdate;

        void ILoggerSubscriptionChange.LogSubscriptionChanged(object sender) => LogSubscriptionChange?.Invoke(sender);

        void ILoggerSubscriptionChange.LogSubscriptionUpdated(object sender) => LogSubscriptionUpdate?.Invoke(sender);
    }
}
