using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each gamma change of a camera (the sender) as an event.
    /// </summary>
    public class GammaRouter : SingletonRefObject, IGammaChange
    {
        /// <param name="name">Names the listener in traces.</param>
        public GammaRouter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public event Void_Object GammaChange;

        public void GammaChanged(object sender) => GammaChange?.Invoke(sender);
    }
}
