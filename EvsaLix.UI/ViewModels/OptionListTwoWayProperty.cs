using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Builds option-list properties whose choice follows an observable and whose changes go out
    /// through a setter.
    /// </summary>
    public static class OptionListTwoWayProperty
    {
        /// <summary>
        /// The chosen option is the one for each value the observable pushes (for the getter's
        /// value until then; a value that names no option keeps the choice); a chosen option's
        /// value is coerced and, unless equal by the comparer to the current one, passed to the
        /// setter. Disposed with the view model.
        /// </summary>
        public static OptionListTwoWayProperty<T> Create<TViewModel, T>(
            TViewModel viewModel,
            Expression<Func<TViewModel, OptionDescriptor<T>>> property,
            IEnumerable<OptionDescriptor<T>> options,
            IObservable<T> observable,
            Func<T> getter,
            Action<T> setter,
            Func<T, T, bool> equalityComparer = null,
            Func<T, T> coercer = null)
            where TViewModel : ViewModelBase
        {
            return new OptionListTwoWayProperty<T>(viewModel, ViewModelExtensions.GetPropertyName(property), options?.ToList(), observable, getter, setter, equalityComparer, coercer)
                .DisposeWith(viewModel);
        }
    }

    /// <summary>
    /// A view model property that holds one of a list of options; the chosen option is restored
    /// from and kept in a settings state.
    /// </summary>
    public sealed class OptionListTwoWayProperty<T> : IDisposable
    {
        internal OptionListTwoWayProperty(ViewModelBase owner, string propertyName, IReadOnlyList<OptionDescriptor<T>> options, string key, ISubscribableState state, T defaultValue)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            SelectedOption = new TwoWayProperty<OptionDescriptor<T>>(owner, propertyName, Find(defaultValue) ?? options.FirstOrDefault());

            // The stored option is applied first (the default when none is stored); later choices
            // are written back. A value that names no option keeps the current choice.
            state?.Subscribe(
                key,
                SelectedOption.ValueChange.Where(o => o != null).Select(o => o.Option),
                value => SelectedOption.Value = Find(value) ?? SelectedOption.Value,
                defaultValue);
        }

        /// <summary>
        /// The choice follows the source's values and goes out through the setter; comparer and
        /// coercer work on the options' values.
        /// </summary>
        internal OptionListTwoWayProperty(ViewModelBase owner, string propertyName, IReadOnlyList<OptionDescriptor<T>> options, IObservable<T> source, Func<T> getter, Action<T> setter, Func<T, T, bool> equalityComparer, Func<T, T> coercer)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (getter == null)
            {
                throw new ArgumentNullException(nameof(getter));
            }

            if (setter == null)
            {
                throw new ArgumentNullException(nameof(setter));
            }

            var equals = equalityComparer ?? EqualityComparer<T>.Default.Equals;
            SelectedOption = new TwoWayProperty<OptionDescriptor<T>>(
                owner,
                propertyName,
                source.Select(Find).Where(o => o != null),
                () => Find(getter()),
                o =>
                {
                    if (o != null)
                    {
                        setter(o.Option);
                    }
                },
                (a, b) => a == null || b == null ? ReferenceEquals(a, b) : equals(a.Option, b.Option),
                coercer == null ? (Func<OptionDescriptor<T>, OptionDescriptor<T>>)null : o => o == null ? null : Find(coercer(o.Option)) ?? o);
        }

        public IReadOnlyList<OptionDescriptor<T>> Options { get; }

        public TwoWayProperty<OptionDescriptor<T>> SelectedOption { get; }

        public void Dispose()
        {
            SelectedOption.Dispose();
        }

        private OptionDescriptor<T> Find(T value)
        {
            return Options.FirstOrDefault(o => EqualityComparer<T>.Default.Equals(o.Option, value));
        }
    }
}
