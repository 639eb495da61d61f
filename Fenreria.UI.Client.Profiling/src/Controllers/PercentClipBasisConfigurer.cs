/*
 * Exposes the percent-clip threshold of a programmable calculation as a current value and a change
 * stream, and writes new thresholds back through IManageProgrammableSettings. A
 * ProgrammableCalculationChangeRouter registered with the settings manager signals setting
 * changes. Each signal re-reads the stored value, and a constructor subscription keeps CurrentClip
 * in step. The node name, key name and observed event all depend on BasisType, and only
 * SMALLEST_APERTURE is handled, so any other basis throws ArgumentOutOfRangeException from the
 * constructor.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class PercentClipBasisConfigurer : BasisConfigurer, IPercentClipBasisConfigurer
    {
        private readonly IManageProgrammableSettings _programmableSettingsManager;

        public PercentClipBasisConfigurer(IManageProgrammableSettings programmableSettingsManager, BeamWidthBasisType basisType) : base(programmableSettingsManager, basisType)
        {
            _programmableSettingsManager = programmableSettingsManager;
            var router = new ProgrammableCalculationChangeRouter();
            // BasisType is already set because the base constructor runs first. The stream is
            // built and CurrentClip subscribed before the router is registered, so whatever the
            // router emits after registration reaches CurrentClip.
            CurrentClipChange = GetClipObserver(programmableSettingsManager, router);
            CurrentClipChange.Subscribe(c => CurrentClip = c).DisposeWith(this);
            // Removal of the router is tied to this object's disposal before the router is even
            // registered.
            Disposable.Create(() =>
            {
                programmableSettingsManager.RemoveCallback(router);
            }).DisposeWith(this);
            programmableSettingsManager.AddCallback(router);
            programmableSettingsManager.EventRefresh(router);
        }

        public PercentClip CurrentClip { get; private set; }

        public IObservable<PercentClip> CurrentClipChange { get; }

        public void Configure(PercentClip clip)
        {
            // Stores clip.Threshold under the same node and key that GetClipObserver reads.
            // CurrentClip updates only when the manager's change event comes back through the
            // router.
            var clipValue = new PersistentStateDictionary { [GetSettingKeyName()] = clip.Threshold };
            _programmableSettingsManager.AddSettings(GetSettingNodeName(), clipValue);
        }

        private IObservable<PercentClip> GetClipObserver(IManageProgrammableSettings programmableSettingsManager, ProgrammableCalculationChangeRouter router)
        {
            switch (BasisType)
            {
                case BeamWidthBasisType.SMALLEST_APERTURE:
                    // Each event re-reads the settings node instead of using the event value. The
                    // stored number is scaled by 100, so 0.135 becomes a PercentClip of 13.5.
                    return router.ObserveSmallestApertureSettingChange().Select(_ =>
                    {
                        var programmableSettings = programmableSettingsManager.GetSettings(GetSettingNodeName());
                        var currentThreshold = programmableSettings.GetValue<double>(GetSettingKeyName()) * 100;
                        return new PercentClip(currentThreshold);
                    }).Publish().RefCount();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private string GetSettingKeyName()
        {
            // Must cover the same basis types as GetClipObserver and GetSettingNodeName; a basis
            // missing from any of them throws ArgumentOutOfRangeException when it is used.
            switch (BasisType)
            {
                case BeamWidthBasisType.SMALLEST_APERTURE:
                    return SmallestApertureSettings.Threshold.ToString();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private string GetSettingNodeName()
        {
            switch (BasisType)
            {
                case BeamWidthBasisType.SMALLEST_APERTURE:
                    return ProgrammableCalculationNames.SmallestAperture.ToString();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
