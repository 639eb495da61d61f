/*
 * Relays each ITriggerChange call to its event with the trigger as sender. The calls cover trigger
 * in and out, input polarity, input delay and its range, and output delay. Name is fixed at
 * construction and plays no part in the relaying.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each trigger setting change as an event; the trigger is the sender.
    /// </summary>
    public class TriggerRouter : SingletonRefObject, ITriggerChange
    {
        /// <param name="name">Names the listener in traces.</param>
        public TriggerRouter(string name)
        {
            Name = name;
        }

        /// <summary>
        /// It is read-only after the constructor, so a router keeps the same name for its whole
        /// lifetime.
        /// </summary>
        public string Name { get; }

        public event Void_Object TriggerInChange;

        public event Void_Object TriggerOutChange;

        public event Void_Object TriggerInPolarityChange;

        public event Void_Object TriggerInDelayChange;

        /// <summary>
        /// This is separate from TriggerInDelayChange: a range change raises only this event, so
        /// handlers that care about both must subscribe to both.
        /// </summary>
        public event Void_Object TriggerInDelayRangeChange;

        public event Void_Object TriggerOutDelayChange;

        public void TriggerInChanged(object sender) => TriggerInChange?.Invoke(sender);

        public void TriggerOutChanged(object sender) => TriggerOutChange?.Invoke(sender);

        public void TriggerInPolarityChanged(object sender) => TriggerInPolarityChange?.Invoke(sender);

        public void TriggerInDelayChanged(object sender) => TriggerInDelayChange?.Invoke(sender);

        public void TriggerInDelayRangeChanged(object sender) => TriggerInDelayRangeChange?.Invoke(sender);

        public void TriggerOutDelayChanged(object sender) => TriggerOutDelayChange?.Invoke(sender);
    }
}
