/*
 * Presents one configurable item to the UI, with a name, an "Iso" flag, a selection flag and an
 * enabled state taken from an IBasisConfigurer. The view model owns the configurer: it mirrors the
 * configurer's enabled state as a live property and disposes the configurer with itself. Enable
 * runs the overridable Configure step first and only then asks the configurer to enable.
 */
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;
using System;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.ViewModels
{
    public class BasisViewModel : ViewModelBase
    {
        public BasisViewModel(IBasisConfigurer configurer, string name, bool isIso)
        {
            Configurer = configurer ?? throw new ArgumentNullException(nameof(configurer));
            Name = name;
            IsIso = isIso;
            // StartWith seeds the stream with the configurer's current state so IsEnabled is
            // correct at once, not only after the next change; initialValue false covers the
            // moment before the first value arrives.
            _isEnabled = Configurer.EnabledChange.StartWith(Configurer.IsEnabled).ToProperty(this, x => x.IsEnabled, initialValue: false).DisposeWith(this);
        }

        private readonly ObservableAsPropertyHelper<bool> _isEnabled;
        protected IBasisConfigurer Configurer { get; }

        private bool _isIso;
        private string _name;
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => UpdateProperty(ref _isSelected, value);
        }

        public bool IsEnabled => _isEnabled?.Value ?? false;

        public string Name
        {
            get => _name;
            private set => UpdateProperty(ref _name, value);
        }

        public bool IsIso
        {
            get => _isIso;
            private set => UpdateProperty(ref _isIso, value);
        }

        /// <summary>
        /// Hook for subclasses; the default does nothing.
        /// </summary>
        public virtual void Configure()
        {

        }

        public void Enable()
        {
            // Configure runs before the configurer is enabled, so a subclass's settings are
            // already in place when enabling takes effect.
            Configure();
            Configurer?.Enable();
        }

        protected override ValueTask DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                // The configurer passed in is disposed here, so callers must not share one
                // configurer between view models or use it after this view model is disposed.
                Configurer?.Dispose();
            }

            return base.DisposeAsync(disposing);
        }
    }
}
