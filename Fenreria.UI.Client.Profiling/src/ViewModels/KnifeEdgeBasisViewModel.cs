/*
 * Holds knife-edge clip percentages and a multiplier, kept in step with a configurer in both
 * directions. The low and high clips are tied together so they always sum to 100. Configure sends
 * the current values back to the configurer.
 */
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;
using System;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.ViewModels
{
    public class KnifeEdgeBasisViewModel : BasisViewModel
    {
        private readonly IKnifeEdgeBasisConfigurer _configurer;

        public KnifeEdgeBasisViewModel(IKnifeEdgeBasisConfigurer configurer, string name, bool isIso) : base(configurer, name, isIso)
        {
            _configurer = configurer ?? throw new ArgumentNullException(nameof(configurer));
            HookController(configurer);
        }

        private double _knifeEdgeHighClip;
        public double KnifeEdgeHighClip
        {
            get => _knifeEdgeHighClip;
            set => UpdateProperty(ref _knifeEdgeHighClip, value);
        }

        private double _knifeEdgeLowClip;
        public double KnifeEdgeLowClip
        {
            get => _knifeEdgeLowClip;
            set => UpdateProperty(ref _knifeEdgeLowClip, value);
        }

        private double _knifeEdgeMultiplier;
        public double KnifeEdgeMultiplier
        {
            get => _knifeEdgeMultiplier;
            set => UpdateProperty(ref _knifeEdgeMultiplier, value);
        }

        public override void Configure()
        {
            // Only the low clip and the multiplier go into the configuration; the high clip is
            // implied as 100 minus the low clip.
            _configurer?.Configure(new KnifeEdgeConfiguration(KnifeEdgeLowClip, KnifeEdgeMultiplier));
        }

        private void HookController(IKnifeEdgeBasisConfigurer knifeEdgeConfigurer)
        {
            // The clip ranges mirror each other: a low clip in 1–49 maps to a high clip in 51–99,
            // and a multiplier in 0.01–9999.
            this.CoerceProperty(x => x.KnifeEdgeMultiplier, v => v < 0.01 ? 0.01 : (v > 9999 ? 9999 : v));
            this.CoerceProperty(x => x.KnifeEdgeLowClip, v => v < 1 ? 1 : (v > 49 ? 49 : v));
            this.CoerceProperty(x => x.KnifeEdgeHighClip, v => v < 51 ? 51 : (v > 99 ? 99 : v));

            // The StartWith configuration is applied on subscribe, before the mirroring
            // subscriptions below exist, so loading it does not cross-update the clips.
            knifeEdgeConfigurer.CurrentConfigurationChange
                .StartWith(knifeEdgeConfigurer.CurrentConfiguration)
                .Subscribe(c =>
                    {
                        KnifeEdgeLowClip = c.LowClipPercent;
                        KnifeEdgeHighClip = c.HighClipPercent;
                        KnifeEdgeMultiplier = c.Multiplier;
                    })
                .DisposeWith(this);

            // When subscribed, this emits the loaded high clip, so the low clip becomes 100 minus
            // it. For example, a high of 95 sets the low to 5.
            this.WhenAnyValue(x => x.KnifeEdgeHighClip)
                .Subscribe(clip => KnifeEdgeLowClip = 100.0 - clip)
                .DisposeWith(this);

            // This is the reverse direction: a low of 30 sets the high to 70, which in turn sets
            // the low back to 30.
            this.WhenAnyValue(x => x.KnifeEdgeLowClip)
                .Subscribe(clip => KnifeEdgeHighClip = 100.0 - clip)
                .DisposeWith(this);
        }
    }
}
