/*
 * Holds one on-axis flag and reports each real change of it, first to the registered listeners and
 * then to the owner's action. A listener that joins later gets the current flag through
 * EventRefresh.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// Whether a partition's widths are taken on the frame axes; on axis at start.
    /// </summary>
    public class AxisIndicator : MarshalByRefObject, IIndicateOnAxis
    {
        private readonly ServerChangeCollection<IAxisChange> _callbacks = new ServerChangeCollection<IAxisChange>(nameof(AxisIndicator));
        private readonly Action _changed;
        private bool _onAxis = true;

        public AxisIndicator(Action changed)
        {
            _changed = changed;
        }

        public bool OnAxis
        {
            get => _onAxis;
            set
            {
                // Setting the same value again returns here, so neither the listeners nor the
                // owner hear of it.
                if (_onAxis == value)
                    return;

                _onAxis = value;
                _callbacks.CallAll(c => c.AxisChange(value));
                // The owner's action runs after every listener has been told.
                _changed?.Invoke();
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IAxisChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IAxisChange);
        }

        /// <summary>
        /// A callback of another kind is skipped and gets nothing.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IAxisChange)?.AxisChange(_onAxis);
        }
    }
}
