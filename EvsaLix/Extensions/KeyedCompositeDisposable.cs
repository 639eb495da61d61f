using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Holds disposables in groups by key; a group is disposed on its own or with all the others,
    /// the last added first.
    /// </summary>
    public sealed class KeyedCompositeDisposable<TKey> : IDisposable
    {
        private readonly Dictionary<TKey, Stack<IDisposable>> _disposables = new Dictionary<TKey, Stack<IDisposable>>();
        private bool _isDisposed;

        public void AddDisposable(TKey key, IDisposable disposable)
        {
            lock (_disposables)
            {
                if (!_isDisposed)
                {
                    _disposables.GetOrAddValue(key, () => new Stack<IDisposable>()).Push(disposable);
                    return;
                }
            }

            // Added after disposal: disposed at once.
            disposable.Dispose();
        }

        /// <summary>
        /// Disposes the group of the key; an unknown key does nothing.
        /// </summary>
        public void Dispose(TKey key)
        {
            Stack<IDisposable> group;
            lock (_disposables)
            {
                if (!_disposables.TryGetValue(key, out group))
                {
                    return;
                }

                _disposables.Remove(key);
            }

            DisposeGroup(group);
        }

        /// <summary>
        /// Disposes every group; disposables added later are kept.
        /// </summary>
        public void DisposeAll()
        {
            List<Stack<IDisposable>> groups;
            lock (_disposables)
            {
                groups = new List<Stack<IDisposable>>(_disposables.Values);
                _disposables.Clear();
            }

            groups.ForEach(DisposeGroup);
        }

        /// <summary>
        /// Disposes every group; disposables added later are disposed at once.
        /// </summary>
        public void Dispose()
        {
            lock (_disposables)
            {
                _isDisposed = true;
            }

            DisposeAll();
        }

        private static void DisposeGroup(Stack<IDisposable> group)
        {
            while (group.Count > 0)
            {
                group.Pop().Dispose();
            }
        }
    }
}
