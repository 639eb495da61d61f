using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The cursor; off at start. Only a change of tracking is notified.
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

        public Point Center { get; set; }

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

        public void EventRefresh(IServerChange callback)
        {
            (callback as ICursorChange)?.CursorTrackingChange(this);
        }
    }
}
