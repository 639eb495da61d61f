/*
 * Tracks whether one beam-width basis type is the one currently selected in the programmable
 * settings, and can select it. The constructor builds a settings-change router and maps its
 * beam-width-basis events to the stored basis type. It derives EnabledChange by comparing that
 * type with BasisType, and a subscription keeps IsEnabled in step. Enable writes the basis
 * setting, and IsEnabled changes only when the resulting settings event comes back through the
 * router.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class BasisConfigurer : DisposableBase, IBasisConfigurer
    {
        private readonly IManageProgrammableSettings _programmableSettingsManager;

        public BasisConfigurer(
            IManageProgrammableSettings programmableSettingsManager,
            BeamWidthBasisType basisType)
        {
            _programmableSettingsManager = programmableSettingsManager
                                           ?? throw new ArgumentNullException(nameof(programmableSettingsManager));
            BasisType = basisType;

            var router = new ProgrammableCalculationChangeRouter();

            // Each router event re-reads the BeamWidthBasis settings and pulls out the Basis
            // value. Publish and RefCount share one such read among all current subscribers
            // instead of doing one read per subscriber.
            var beamWidthBasisChange = router.ObserveBeamWidthBasisSettingChange()
                                             .Select(_ =>
                                                 {
                                                     var settings =
                                                         programmableSettingsManager.GetSettings(ProgrammableCalculationNames.BeamWidthBasis
                                                                                                     .ToString());
                                                     var type =
                                                         settings.GetValue<BeamWidthBasisType>(BeamWidthBasisSettings
                                                                                                   .Basis
                                                                                                   .ToString());
                                                     return type;
                                                 })
                                             .Publish()
                                             .RefCount();
            EnabledChange = beamWidthBasisChange.Select(type => type == BasisType);

            // This subscription is made before the router is registered and refreshed below, so
            // events raised by those calls already update IsEnabled.
            EnabledChange.Subscribe(enabled => { IsEnabled = enabled; })
                         .DisposeWith(this);

            // Unregistering the router is tied to this object's disposal, alongside the
            // subscription above.
            Disposable.Create(() => { programmableSettingsManager.RemoveCallback(router); })
                      .DisposeWith(this);

            programmableSettingsManager.AddCallback(router);
            programmableSettingsManager.EventRefresh(router);
        }

        #region Implementation of IBasisConfigurer

        public BeamWidthBasisType BasisType { get; }
        public bool IsEnabled { get; private set; }
        public IObservable<bool> EnabledChange { get; }

        /// <summary>
        /// Returns early when this basis is already the selected one; otherwise it writes a
        /// settings dictionary whose Basis entry is BasisType. IsEnabled is not set here; it
        /// follows the settings event that the write produces.
        /// </summary>
        public void Enable()
        {
            if(IsEnabled)
            {
                return;
            }

            var basisSetting = new PersistentStateDictionary
                               {
                                   [BeamWidthBasisSettings.Basis.ToString()] = BasisType
                               };

            _programmableSettingsManager.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(),
                basisSetting);
        }
        #endregion
    }
}
