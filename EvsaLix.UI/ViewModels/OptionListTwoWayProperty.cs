using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.ViewModels
{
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
