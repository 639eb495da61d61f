using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using ReactiveUI;

namespace EvsaLix.UI.ViewModels
{
    public static class ViewModelExtensions
    {
        /// <summary>
        /// Whether a validation found no errors (the errors of INotifyDataErrorInfo.GetErrors).
        /// </summary>
        public static bool IsEmpty(this IEnumerable errors)
        {
            return errors == null || !errors.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// Disposes the item when the view model is disposed, and returns the item.
        /// </summary>
        public static T DisposeWith<T>(this T item, ViewModelBase owner) where T : IDisposable
        {
            return DisposableExtensions.DisposeWith(item, (DisposableBase)owner);
        }

        /// <summary>
        /// A property of the view model whose value is the latest the source pushed; each new
        /// value raises the property's change.
        /// </summary>
        public static ReadOnlyProperty<T> GetReadOnlyProperty<TViewModel, T>(this TViewModel viewModel, Expression<Func<TViewModel, T>> property, IObservable<T> source)
            where TViewModel : ViewModelBase
        {
            return new ReadOnlyProperty<T>(viewModel, GetPropertyName(property), source);
        }

        /// <summary>
        /// Every value later set through UpdateProperty on the property first goes through the
        /// coercion.
        /// </summary>
        public static void CoerceProperty<TViewModel, T>(this TViewModel viewModel, Expression<Func<TViewModel, T>> property, Func<T, T> coerce)
            where TViewModel : ViewModelBase
        {
            viewModel.SetCoercion(GetPropertyName(property), coerce ?? throw new ArgumentNullException(nameof(coerce)));
        }

        /// <summary>
        /// A choice among the options, exposed as the property; the chosen option is kept in the
        /// settings state under the key, and the default is chosen when nothing is stored.
        /// </summary>
        public static OptionListTwoWayProperty<T> GetPropertyForOptionListState<TViewModel, T>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, OptionDescriptor<T>>> property,
            IReadOnlyList<OptionDescriptor<T>> options,
            string key,
            ISubscribableState state,
            T defaultValue)
            where TViewModel : ViewModelBase
        {
            return new OptionListTwoWayProperty<T>(viewModel, GetPropertyName(property), options, key, state, defaultValue)
                .DisposeWith(viewModel);
        }

        /// <summary>
        /// Runs the block each time the view model is activated. What the block adds to the
        /// disposables is disposed when the view model is deactivated, after the block has ended.
        /// </summary>
        public static void WhenActivated<TViewModel>(this TViewModel viewModel, Func<CompositeAsyncDisposable, Task> block)
            where TViewModel : IActivatableViewModel
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            ViewForMixins.WhenActivated(viewModel, (CompositeDisposable deactivation) =>
            {
                var disposables = new CompositeAsyncDisposable();
                var activation = block(disposables);
                Disposable.Create(() => DisposeAfter(activation, disposables).Forget()).DisposeWith(deactivation);
            });
        }

        private static async Task DisposeAfter(Task activation, CompositeAsyncDisposable disposables)
        {
            try
            {
                await activation.ConfigureAwait(false);
            }
            finally
            {
                await disposables.DisposeAsync().ConfigureAwait(false);
            }
        }

        internal static string GetPropertyName<TViewModel, T>(Expression<Func<TViewModel, T>> property)
        {
            if (property?.Body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression must name a property of the view model.", nameof(property));
        }
    }
}
