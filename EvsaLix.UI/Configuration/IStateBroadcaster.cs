using System;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Hands a state to whoever keeps a part of it: a store asks each listener of the key to add
    /// its part to the state, a load gives the state to each listener of the key.
    /// </summary>
    public interface IStateBroadcaster
    {
        /// <summary>
        /// True while a loading context is open or a state is being loaded.
        /// </summary>
        bool IsLoading { get; }

        IObservable<bool> IsLoadingChange { get; }

        /// <summary>
        /// Marks a load as under way until the result is disposed; contexts nest.
        /// </summary>
        IDisposable NewLoadingContext();

        /// <summary>
        /// Marks a store as under way until the result is disposed; contexts nest.
        /// </summary>
        IDisposable NewStoringContext();

        /// <summary>
        /// The states loaded under the key.
        /// </summary>
        IObservable<StateNotification> LoadStateForKey(string key);

        /// <summary>
        /// The states stored under the key; a listener adds its part to the notification's state.
        /// </summary>
        IObservable<StateNotification> StoreStateForKey(string key);

        void LoadState(IPersistentStateDictionary state, string key);

        void StoreState(IPersistentStateDictionary state, string key);

        /// <summary>
        /// Asks the listeners of <see cref="LoadRequested"/> whether the state may be loaded.
        /// </summary>
        StateLoadRequest RequestLoad(IPersistentStateDictionary state);

        /// <summary>
        /// The load requests; a listener may cancel one, giving its reason.
        /// </summary>
        IObservable<StateLoadRequest> LoadRequested { get; }
    }
}
