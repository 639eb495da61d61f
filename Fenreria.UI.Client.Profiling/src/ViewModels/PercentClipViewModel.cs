/*
 * Edits the percentage clip of a basis configurer: Clip follows the configurer's current value,
 * and Configure sends the edited value back as a PercentClip.
 */
using System;
using System.Reactive.Linq;
using EvsaLix.UI.ViewModels;
using JetBrains.Annotations;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
    public class PercentClipViewModel : BasisViewModel
    {
        private readonly IPercentClipBasisConfigurer _configurer;
        private double _clip;

        public PercentClipViewModel(IPercentClipBasisConfigurer configurer, string name, bool isIso)
            : base(configurer, name, isIso)
        {
            _configurer = configurer;
            HookController(_configurer);
        }

        public double Clip
        {
            get => _clip;
            set => UpdateProperty(ref _clip, value);
        }

        public override void Configure()
        {
            // Nothing is sent when no configurer was given.
            _configurer?.Configure(new PercentClip(Clip));
        }

        private void HookController([NotNull] IPercentClipBasisConfigurer configurer)
        {
            // Clamps Clip to the range 1 through 100, so 0.5 becomes 1 and 150 becomes 100. This
            // is set up before the subscription below, which pushes the configurer's current clip
            // at once through StartWith.
            this.CoerceProperty(x => x.Clip, v => v < 1 ? 1 : v > 100 ? 100 : v);
            configurer.CurrentClipChange
                      .StartWith(configurer.CurrentClip)
                      .Subscribe(c => { Clip = c.Percent; })
                      .DisposeWith(this);
        }
    }
}
