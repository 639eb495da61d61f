using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The value behind a view model property that can be read and written; a change raises the
    /// property's change on the view model.
    /// </summary>
    public sealed class TwoWayProperty<T> : IDisposable
    {
        private readonly ViewModelBase _owner;
        private readonly string _propertyName;
        private readonly Subject<T> _valueChange = new Subject<T>();
        private T _value;

        internal TwoWayProperty(ViewModelBase owner, string propertyName, T value)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _propertyName = propertyName;
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                _owner.NotifyOfPropertyChange(_propertyName);
                _valueChange.OnNext(value);
            }
        }

        internal IObservable<T> ValueChange => _valueChange;

        public void Dispose()
        {
            _valueChange.OnCompleted();
            _valueChange.Dispose();
        }
    }
}
