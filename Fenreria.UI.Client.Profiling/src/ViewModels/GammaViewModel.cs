/*
 * Binds a gamma value both ways to a gamma controller and clamps it between fixed bounds. Values
 * from the controller are applied first, then every change to Gamma is pushed back to the
 * controller.
 */
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Configuration;
using System;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.ViewModels
{
    public class GammaViewModel : ViewModelBase
    {
        public GammaViewModel(IGammaController controller)
        {
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));

            // The bounds are set before the coercion is registered, because its lambda reads them.
            // For example, 12 becomes 10 and 0.5 becomes 1.
            Minimum = 1.0;
            Maximum = 10.0;

            this.CoerceProperty(x => x.Gamma, v => v < Minimum ? Minimum : (v > Maximum ? Maximum : v));

            // StartWith loads the controller's current gamma before the reverse subscription below
            // exists.
            controller.GammaChange
                .StartWith(controller.Gamma)
                .Subscribe(g => Gamma = g)
                .DisposeWith(this);

            // WhenAnyValue also emits the current value on subscribe, so the controller receives
            // the just-loaded gamma once at construction.
            this.WhenAnyValue(x => x.Gamma)
                .Subscribe(controller.ChangeGamma)
                .DisposeWith(this);
        }

        private double _gamma;
        public double Maximum { get; }
        public double Minimum { get; }

        public double Gamma
        {
            get => _gamma;
            set => UpdateProperty(ref _gamma, value);
        }
    }
}
