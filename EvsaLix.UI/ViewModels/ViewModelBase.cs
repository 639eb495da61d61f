using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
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
    /// DisposeAsync(bool) once. Validation checks a property against its data annotation
    /// attributes (System.ComponentModel.DataAnnotations) and reports the errors through
    /// INotifyDataErrorInfo.
    /// </summary>
    public abstract class ViewModelBase : DisposableBase, IReactiveObject, IActivatableViewModel, IAsyncDisposable, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, Delegate> _coercions = new Dictionary<string, Delegate>();
        private readonly Dictionary<string, IReadOnlyList<string>> _errors = new Dictionary<string, IReadOnlyList<string>>();
        private IAppLogger _logger;
        private bool _isMinimized;

        protected ViewModelBase()
        {
            // ReactiveUI passes RaisePropertyChanging/Changed on to the events only once these are
            // wired; without them bindings and DynamicData never see a change.
            this.SubscribePropertyChangingEvents();
            this.SubscribePropertyChangedEvents();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Whether the view showing this view model is minimized, so that it need not be kept up
        /// to date; set by whoever hosts the view.
        /// </summary>
        public bool IsMinimized
        {
            get => _isMinimized;
            set => UpdateProperty(ref _isMinimized, value);
        }

        public bool HasErrors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.Count > 0;
                }
            }
        }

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

        /// <summary>
        /// Sets the field like UpdateProperty; with Force the change is raised even when the value
        /// is the one the field has.
        /// </summary>
        protected bool UpdateProperty<T>(ref T field, T value, PropertyUpdateOption option, [CallerMemberName] string propertyName = null)
        {
            if (UpdateProperty(ref field, value, propertyName))
            {
                return true;
            }

            if (option == PropertyUpdateOption.Force)
            {
                this.RaisePropertyChanging(propertyName);
                this.RaisePropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The errors the last validation of the property found; all properties' errors for a null
        /// or empty name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            lock (_errors)
            {
                if (string.IsNullOrEmpty(propertyName))
                {
                    return _errors.Values.SelectMany(e => e).ToList();
                }

                return _errors.TryGetValue(propertyName, out var errors) ? errors : Array.Empty<string>();
            }
        }

        /// <summary>
        /// Checks the property's current value against its validation attributes, keeps the errors
        /// found, and raises ErrorsChanged for the property.
        /// </summary>
        protected void ValidateProperty(string propertyName)
        {
            var property = GetType().GetProperty(propertyName) ?? throw new ArgumentException($"{GetType().Name} has no property {propertyName}.", nameof(propertyName));
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results);
            lock (_errors)
            {
                if (results.Count == 0)
                {
                    _errors.Remove(propertyName);
                }
                else
                {
                    _errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
                }
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            NotifyOfPropertyChange(nameof(HasErrors));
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
