/*
 * Holds the crosshair's center and tracking. Every set, even to the same value, tells the
 * listeners and then the owner's action, and a late listener gets both values through
 * EventRefresh.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The crosshair the distances are measured to; off at start.
    /// </summary>
    public class Crosshair : MarshalByRefObject, ICrosshair
    {
        private readonly ServerChangeCollection<ICrosshairChange> _callbacks = new ServerChangeCollection<ICrosshairChange>(nameof(Crosshair));
        private readonly Action _changed;
        /// <summary>
        /// Starts at the default point, (0,0).
        /// </summary>
        private Point _center;
        /// <summary>
        /// Starts at the enum's zero value.
        /// </summary>
        private CrosshairTracking _tracking;

        public Crosshair(Action changed)
        {
            _changed = changed;
        }

        public Point Center
        {
            get => _center;
            set
            {
                _center = value;
                // Listeners get the new point itself, while a tracking change passes the whole
                // crosshair.
                _callbacks.CallAll(c => c.CrosshairPositionChange(value));
                _changed?.Invoke();
            }
        }

        public CrosshairTracking Tracking
        {
            get => _tracking;
            set
            {
                _tracking = value;
                _callbacks.CallAll(c => c.CrosshairTrackingChange(this));
                _changed?.Invoke();
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ICrosshairChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ICrosshairChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Tracking goes before position, so a listener has the mode before the point arrives.
            if (callback is ICrosshairChange change)
            {
                change.CrosshairTrackingChange(this);
                change.CrosshairPositionChange(_center);
            }
        }
    }
}
