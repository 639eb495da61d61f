using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace EvsaLix
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Calls onAdd for every item in the collection now and for every item added later, and
        /// onRemove for every item removed, until the result is disposed; disposing it calls
        /// onRemove for the items it still follows.
        /// </summary>
        public static IDisposable ForEveryItem<T>(this ObservableCollection<T> collection, Action<T> onAdd, Action<T> onRemove)
        {
            return new ItemTracker<T>(collection, collection, onAdd, onRemove);
        }

        /// <summary>
        /// Calls onAdd for every item in the list now and, when the list reports its changes, for
        /// every item added later, and onRemove for every item removed, until the result is
        /// disposed; disposing it calls onRemove for the items it still follows.
        /// </summary>
        public static IDisposable ForEveryReadOnlyItem<T>(this IReadOnlyList<T> list, Action<T> onAdd, Action<T> onRemove)
        {
            return new ItemTracker<T>(list, list as INotifyCollectionChanged, onAdd, onRemove);
        }

        /// <summary>
        /// Follows one collection; it expects the collection to change on one thread at a time,
        /// as WPF collections do.
        /// </summary>
        private sealed class ItemTracker<T> : IDisposable
        {
            private readonly IEnumerable<T> _items;
            private readonly INotifyCollectionChanged _notifier;
            private readonly Action<T> _onAdd;
            private readonly Action<T> _onRemove;
            private readonly List<T> _tracked = new List<T>();
            private bool _isDisposed;

            public ItemTracker(IEnumerable<T> items, INotifyCollectionChanged notifier, Action<T> onAdd, Action<T> onRemove)
            {
                _items = items ?? throw new ArgumentNullException(nameof(items));
                _notifier = notifier;
                _onAdd = onAdd ?? throw new ArgumentNullException(nameof(onAdd));
                _onRemove = onRemove ?? throw new ArgumentNullException(nameof(onRemove));

                if (_notifier != null)
                {
                    _notifier.CollectionChanged += WhenCollectionChanges;
                }

                AddRange(_items.ToList());
            }

            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;

                if (_notifier != null)
                {
                    _notifier.CollectionChanged -= WhenCollectionChanges;
                }

                RemoveRange(_tracked.ToList());
            }

            private void WhenCollectionChanges(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (_isDisposed)
                {
                    return;
                }

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        AddRange(Items(e.NewItems));
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        RemoveRange(Items(e.OldItems));
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        RemoveRange(Items(e.OldItems));
                        AddRange(Items(e.NewItems));
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset does not say what was removed, so every tracked item is removed
                        // and the collection's items are added again.
                        RemoveRange(_tracked.ToList());
                        AddRange(_items.ToList());
                        break;
                }
            }

            private void AddRange(IEnumerable<T> items)
            {
                foreach (var item in items)
                {
                    _tracked.Add(item);
                    _onAdd(item);
                }
            }

            private void RemoveRange(IEnumerable<T> items)
            {
                foreach (var item in items)
                {
                    if (_tracked.Remove(item))
                    {
                        _onRemove(item);
                    }
                }
            }

            private static IEnumerable<T> Items(IList list) => list?.Cast<T>() ?? Enumerable.Empty<T>();
        }
    }
}
