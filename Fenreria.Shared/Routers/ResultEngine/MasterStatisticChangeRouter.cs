/*
 * Relays the statistics' mode, frame count, time, reset-on-start and reset calls to events,
 * handing on the sender unchanged. The methods are explicit, so they are reached only through
 * IMasterStatisticChange. As a MarshalByRefObject, the router can be passed by reference across an
 * application domain boundary.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Raises each change of the statistics' settings, and their reset, as an event; the statistics are the sender.
    /// </summary>
    public class MasterStatisticChangeRouter : MarshalByRefObject, IMasterStatisticChange
    {
        public event Void_Object ModeChange;

        public event Void_Object FrameCountChange;

        public event Void_Object TimeChange;

        public event Void_Object ResetOnStartChange;

        public event Void_Object ResetChange;

        void IMasterStatisticChange.ModeChanged(object sender) => ModeChange?.Invoke(sender);

        void IMasterStatisticChange.FrameCountChanged(object sender) => FrameCountChange?.Invoke(sender);

        void IMasterStatisticChange.TimeChanged(object sender) => TimeChange?.Invoke(sender);

        void IMasterStatisticChange.ResetOnStartChanged(object sender) => ResetOnStartChange?.Invoke(sender);

        /// <summary>
        /// A reset arrives as StatisticsReset but is raised as ResetChange, so subscribers must use
        /// that name.
        /// </summary>
        void IMasterStatisticChange.StatisticsReset(object sender) => ResetChange?.Invoke(sender);
    }
}
