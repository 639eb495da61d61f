using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Builds view model properties whose value follows an observable and whose changes go out
    /// through a setter.
    /// </summary>
    public static class TwoWayProperty
    {
        /// <summary>
        /// The property takes each value the observable pushes (the getter's value until then);
        /// a value set on it is coerced and, unless equal by the comparer to the current one,
        /// passed to the setter. Disposed with the view model.
        /// </summary>
        public static TwoWayProperty<T> Create<TViewModel, T>(
            TViewModel viewModel,
            Expression<Func<TViewModel, T>> property,
            IObservable<T> observable,
            Func<T> getter,
            Action<T> setter,
            Func<T, T, bool> equalityComparer = null,
            Func<T, T> coercer = null)
            where TViewModel : ViewModelBase
        {
            return new TwoWayProperty<T>(viewModel, ViewModelExtensions.GetPropertyName(property), observable, getter, setter, equalityComparer, coercer)
                .DisposeWith(viewModel);
        }

        /// <summary>
        /// As above, for a property whose type differs from the value's: toProperty and
        /// fromProperty convert between them; comparer and coercer work on the value.
        /// </summary>
        public static TwoWayProperty<TProperty, TValue> Create<TViewModel, TProperty, TValue>(
            TViewModel viewModel,
            Expression<Func<TViewModel, TProperty>> property,
            IObservable<TValue> observable,
            Func<TValue, TProperty> toProperty,
            Func<TProperty, TValue> fromProperty,
            Func<TValue> getter,
            Action<TValue> setter,
            Func<TValue, TValue, bool> equalityComparer = null,
            Func<TValue, TValue> coercer = null)
            where TViewModel : ViewModelBase
        {
            if (observable == null)
            {
                throw new ArgumentNullException(nameof(observable));
            }

            var equals = equalityComparer ?? EqualityComparer<TValue>.Default.Equals;
            var inner = new TwoWayProperty<TProperty>(
                viewModel,
                ViewModelExtensions.GetPropertyName(property),
                observable.Select(toProperty),
                () => toProperty(getter()),
                p => setter(fromProperty(p)),
                (a, b) => equals(fromProperty(a), fromProperty(b)),
                coercer == null ? (Func<TProperty, TProperty>)null : p => toProperty(coercer(fromProperty(p))));
            return new TwoWayProperty<TProperty, TValue>(inner).DisposeWith(viewModel);
        }
    }

    /// <summary>
    /// The value behind a view model property that can be read and written; a change raises the
    /// property's change on the view model.
    /// </summary>
    public sealed class TwoWayProperty<T> : IDisposable
    {
        private readonly ViewModelBase _owner;
        private readonly string _propertyName;
        private readonly Subject<T> _valueChange = new Subject<T>();
        private readonly Func<T, T, bool> _equals = EqualityComparer<T>.Default.Equals;
        private readonly Func<T, T> _coerce;
        private readonly Action<T> _setter;
        private readonly IDisposable _subscription;
        private T _value;

        internal TwoWayProperty(ViewModelBase owner, string propertyName, T value)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _propertyName = propertyName;
            _value = value;
        }

        /// <summary>
        /// A property that follows the source (starting from the getter's value) and hands each
        /// value set on it, coerced, to the setter.
        /// </summary>
        internal TwoWayProperty(ViewModelBase owner, string propertyName, IObservable<T> source, Func<T> getter, Action<T> setter, Func<T, T, bool> equalityComparer, Func<T, T> coercer)
            : this(owner, propertyName, getter == null ? throw new ArgumentNullException(nameof(getter)) : getter())
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            _setter = setter ?? throw new ArgumentNullException(nameof(setter));
            _equals = equalityComparer ?? _equals;
            _coerce = coercer;

            // A value from the source only updates the property; it is not sent back out.
            _subscription = source.Subscribe(value =>
            {
                if (_equals(_value, value))
                {
                    return;
                }

                _value = value;
                _owner.NotifyOfPropertyChange(_propertyName);
            });
        }

        public T Value
        {
            get => _value;
            set
            {
                if (_coerce != null)
                {
                    value = _coerce(value);
                }

                if (_equals(_value, value))
                {
                    return;
                }

                _value = value;
                _owner.NotifyOfPropertyChange(_propertyName);
                _valueChange.OnNext(value);
                _setter?.Invoke(value);
            }
        }

        internal IObservable<T> ValueChange => _valueChange;

        public void Dispose()
        {
            _subscription?.Dispose();
            _valueChange.OnCompleted();
            _valueChange.Dispose();
        }
    }

    /// <summary>
    /// A view model property of one type over a value of another; the conversions are made by the
    /// property it wraps.
    /// </summary>
    public sealed class TwoWayProperty<TProperty, TValue> : IDisposable
    {
        private readonly TwoWayProperty<TProperty> _property;

        internal TwoWayProperty(TwoWayProperty<TProperty> property)
        {
            _property = property;
        }

        public TProperty Value
        {
            get => _property.Value;
            set => _property.Value = value;
        }

        public void Dispose()
        {
            _property.Dispose();
        }
    }
}
