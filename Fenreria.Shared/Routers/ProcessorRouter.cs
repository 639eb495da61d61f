using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each frame processor change as an event; the processor is the sender.
    /// </summary>
    public class ProcessorRouter : SingletonRefObject, IProcessorChange
    {
        public event Void_Object SummingCountChange;

        public event Void_Object AveragingCountChange;

        public void SummingCountChanged(object sender) => SummingCountChange?.Invoke(sender);

        public void AveragingCountChanged(object sender) => AveragingCountChange?.Invoke(sender);
    }
}
