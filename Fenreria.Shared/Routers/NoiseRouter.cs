/*
 * Relays each noise setting call to the like-named event with the same sender; without a
 * subscriber a call does nothing.
 */
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each noise setting change as an event.
    /// </summary>
    public class NoiseRouter : SingletonRefObject, INoiseChange
    {
        public event Void_Object NoiseDBChange;

        public event Void_Object OffsetDCChange;

        public event Void_Object NoiseTypeChange;

        /// <summary>
        /// These methods are public, so code holding the router itself can raise the events too,
        /// not only INoiseChange callers.
        /// </summary>
        public void NoiseDBChanged(object sender) => NoiseDBChange?.Invoke(sender);

        public void OffsetDCChanged(object sender) => OffsetDCChange?.Invoke(sender);

        public void NoiseTypeChanged(object sender) => NoiseTypeChange?.Invoke(sender);
    }
}
