using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.UI.UserInput;
using ReactiveUI;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification that ReactiveUI observes
    /// (WhenAnyValue, ToProperty), activation, the user input services, and disposal of what is
    /// tied to the view model with DisposeWith. Disposal, whether by Dispose or DisposeAsync, runs
    /// DisposeAsync(bool) once.
    /// </summary>
    public abstract class ViewModelBase : DisposableBase, IReactiveObject, IActivatableViewModel, IAsyncDisposable
    {
        private readonly Dictionary<string, Delegate> _coercions = new Dictionary<string, Delegate>();
        private IAppLogger _logger;

        protected ViewModelBase()
        {
            // ReactiveUI passes RaisePropertyChanging/Changed on to the events only once these are
            // wired; without them bindings and DynamicData never see a change.
            this.SubscribePropertyChangingEvents();
            this.SubscribePropertyChangedEvents();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// The dialogs, messages and file prompts shown to the user; set by whoever builds the view
        /// model.
        /// </summary>
        public IUserInputProvider UserInputProvider { get; set; }

        protected ILightboxLauncher LightboxLauncher => UserInputProvider?.MainDialogHost.LightboxLauncher;

        protected IAppLogger Logger => _logger ??= AppLogger.DefaultFactory.CreateLogger<ViewModelBase>();

        /// <summary>
        /// Raises a change of the property, e.g. of a computed one or of the indexer ("Item[]").
        /// </summary>
        public void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Sets the field and raises the change when the value, after any coercion registered for
        /// the property, differs from the field.
        /// </summary>
        protected bool UpdateProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            Delegate coercion;
            lock (_coercions)
            {
                _coercions.TryGetValue(propertyName ?? string.Empty, out coercion);
            }

            if (coercion is Func<T, T> coerce)
            {
                value = coerce(value);
            }

            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            this.RaisePropertyChanging(propertyName);
            field = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        public async ValueTask DisposeAsync()
        {
            if (!TryBeginDispose()) return;
            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes what was tied to the view model; overrides add their own clean-up and call the
        /// base.
        /// </summary>
        protected virtual ValueTask DisposeAsync(bool disposing)
        {
            base.Dispose(disposing);
            return default;
        }

        protected override void Dispose(bool disposing)
        {
            ValueTask disposal = DisposeAsync(disposing);
            if (!disposal.IsCompletedSuccessfully)
            {
                disposal.AsTask().GetAwaiter().GetResult();
            }
        }

        internal void SetCoercion<T>(string propertyName, Func<T, T> coerce)
        {
            lock (_coercions)
            {
                _coercions[propertyName] = coerce;
            }
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args)
        {
            PropertyChanging?.Invoke(this, args);
        }

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
