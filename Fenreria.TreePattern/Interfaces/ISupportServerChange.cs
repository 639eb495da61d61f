namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// A service that notifies registered change callbacks. A callback that is not of the
    /// service's change type is refused.
    /// </summary>
    public interface ISupportServerChange
    {
        bool AddCallback(IServerChange callback);

        bool RemoveCallback(IServerChange callback);

        /// <summary>
        /// Sends the current state to one callback, so a new listener starts in step.
        /// </summary>
        void EventRefresh(IServerChange callback);
    }
}
