using System;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// A node of persisted settings that values subscribe to: a subscribed value is set from the
    /// stored one (or its default) and its later changes are stored. Disposing the node ends its
    /// subscriptions.
    /// </summary>
    public interface ISubscribableState : IDisposable
    {
        /// <summary>
        /// The child node at the path.
        /// </summary>
        ISubscribableState Subscribe(SettingPath path);

        /// <summary>
        /// Applies the value stored under the key, or the default, and stores each value the
        /// source pushes; disposing the result ends this.
        /// </summary>
        IDisposable Subscribe<T>(string key, IObservable<T> source, Action<T> apply, T defaultValue);

        /// <summary>
        /// Applies the value stored under the key of the child node at the path, or the default,
        /// through set, and stores the value get returns; disposing the result ends this.
        /// </summary>
        IDisposable Subscribe<T>(SettingPath path, string key, Func<T> get, Action<T> set, T defaultValue);
    }
}
