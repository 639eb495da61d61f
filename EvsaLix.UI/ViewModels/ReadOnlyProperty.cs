using System;
using System.Collections.Generic;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The value of a view model property that follows an observable; each new value raises the
    /// property's change on the view model. Disposing stops following.
    /// </summary>
    public sealed class ReadOnlyProperty<T> : IDisposable
    {
        private readonly IDisposable _subscription;
        private T _value;

        internal ReadOnlyProperty(ViewModelBase owner, string propertyName, IObservable<T> source)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            _subscription = source.Subscribe(value =>
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                owner.NotifyOfPropertyChange(propertyName);
            });
        }

        public T Value => _value;

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
