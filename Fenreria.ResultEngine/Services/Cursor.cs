/*
 * Holds the cursor's center, rotation and tracking and reports them to listeners. Center and
 * rotation travel together as one position change, so setting either sends both current values.
 * Only a tracking change also calls the owner's action.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The cursor; off at start. A change of tracking, center or rotation is notified.
    /// </summary>
    public class Cursor : MarshalByRefObject, ICursor
    {
        private readonly ServerChangeCollection<ICursorChange> _callbacks = new ServerChangeCollection<ICursorChange>(nameof(Cursor));
        private readonly Action _changed;
        private CrosshairTracking _tracking;

        public Cursor(Action changed)
        {
            _changed = changed;
        }

        private Point _center;
        private double _rotation;

        public Point Center
        {
            get => _center;
            set
            {
                _center = value;
                // Every set notifies, even with the same point; the rotation sent is the one
                // already stored.
                _callbacks.CallAll(c => c.CursorPositionChange(_center, _rotation));
            }
        }

        public double Rotation
        {
            get => _rotation;
            set
            {
                _rotation = value;
                // The center sent is the current one, so setting center and then rotation sends
                // two position changes.
                _callbacks.CallAll(c => c.CursorPositionChange(_center, _rotation));
            }
        }

        public CrosshairTracking Tracking
        {
            get => _tracking;
            set
            {
                _tracking = value;
                _callbacks.CallAll(c => c.CursorTrackingChange(this));
                _changed?.Invoke();
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ICursorChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ICursorChange);
        }

        /// <summary>
        /// Tracking goes out first, then center and rotation together; a callback of another kind
        /// gets nothing.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as ICursorChange)?.CursorTrackingChange(this);
            (callback as ICursorChange)?.CursorPositionChange(_center, _rotation);
        }
    }
}
