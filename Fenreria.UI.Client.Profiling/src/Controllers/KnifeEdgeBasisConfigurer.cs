/*
 * Keeps a knife-edge beam-width configuration in step with a programmable settings store. A router
 * registered with the settings manager emits when the knife-edge settings change, and each
 * emission rereads the stored threshold and multiplier into a new KnifeEdgeConfiguration. That
 * shared stream keeps CurrentConfiguration up to date and is also exposed to outside subscribers.
 * Configure writes a configuration back to the same settings entry.
 */
using System;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Controllers
{
    public class KnifeEdgeBasisConfigurer : BasisConfigurer, IKnifeEdgeBasisConfigurer
    {
        private readonly IManageProgrammableSettings _programmableSettingsManager;

        /// <summary>
        /// The base class receives the same manager along with the KnifeEdge basis type; the
        /// manager is null-checked here, after it has already been passed to the base constructor.
        /// </summary>
        public KnifeEdgeBasisConfigurer(IManageProgrammableSettings programmableSettingsManager)
            : base(programmableSettingsManager, BeamWidthBasisType.KnifeEdge)
        {
            _programmableSettingsManager = programmableSettingsManager ?? throw new ArgumentNullException(nameof(programmableSettingsManager));

            var router = new ProgrammableCalculationChangeRouter();
            var currentConfigurationChange = router.ObserveKnifeEdgeSettingChange()
                .Select(_ =>
                {
                    var settings = _programmableSettingsManager.GetSettings(ProgrammableCalculationNames.KnifeEdgeSettings.ToString());
                    // The stored threshold is multiplied by 100, so a stored 0.05 becomes 5.0 in
                    // the configuration; Configure writes LowClipThreshold back without dividing.
                    var lowClipThreshold = settings.GetValue<double>(KnifeEdgeSettings.LowClipThreshold.ToString()) * 100;
                    var multiplier = settings.GetValue<double>(KnifeEdgeSettings.Multiplier.ToString());
                    return new KnifeEdgeConfiguration(lowClipThreshold, multiplier);
                })
                .Publish()
                .RefCount();
            CurrentConfigurationChange = currentConfigurationChange;

            // This subscription lives as long as the configurer, which keeps the ref-counted
            // stream connected even when no outside observer is attached.
            currentConfigurationChange
                .Subscribe(c => CurrentConfiguration = c)
                .DisposeWith(this);

            // The cleanup is registered before the router is added, so disposing the configurer
            // always unregisters it from the manager.
            Disposable.Create(() => programmableSettingsManager.RemoveCallback(router))
                .DisposeWith(this);

            // The subscription above is already in place, so whatever the refresh triggers reaches
            // it and fills CurrentConfiguration.
            programmableSettingsManager.AddCallback(router);
            programmableSettingsManager.EventRefresh(router);
        }

        /// <summary>
        /// Stays null until the router first emits.
        /// </summary>
        public KnifeEdgeConfiguration CurrentConfiguration { get; private set; }

        public IObservable<KnifeEdgeConfiguration> CurrentConfigurationChange { get; }

        public void Configure(KnifeEdgeConfiguration configuration)
        {
            IPersistentStateDictionary settings = new PersistentStateDictionary
            {
                [KnifeEdgeSettings.LowClipThreshold.ToString()] = configuration.LowClipThreshold,
                [KnifeEdgeSettings.Multiplier.ToString()] = configuration.Multiplier,
            };
            _programmableSettingsManager.AddSettings(ProgrammableCalculationNames.KnifeEdgeSettings.ToString(), settings);
        }
    }
}
