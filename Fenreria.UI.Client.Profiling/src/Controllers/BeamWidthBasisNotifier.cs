/*
 * Publishes the selected beam-width basis type, holding back changes until the settings manager
 * signals that settings have been distributed. A change of the basis setting updates CurrentBasis
 * and marks a pending change. A change to knife-edge or smallest-aperture settings marks one only
 * when the matching basis is current. On each SettingsDistribute event, a pending change is pushed
 * once through CurrentBasisChange and the mark is cleared.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    public class BeamWidthBasisNotifier : DisposableBase, IBeamWidthBasisNotifier
    {
        private readonly Subject<BeamWidthBasisType> _beamWidthBasisTypeSubject;
        private readonly Interfaces.ResultEngine.IManageProgrammableSettings _programmableSettingsManager;
        /// <summary>
        /// Set by the change handlers and cleared after publishing, so several settings events
        /// before one distribution produce a single notification.
        /// </summary>
        private bool _hasChanges;

        public BeamWidthBasisNotifier(
            Interfaces.ResultEngine.IManageProgrammableSettings programmableSettingsManager)

        {
            _programmableSettingsManager = programmableSettingsManager
                                           ?? throw new ArgumentNullException(nameof(programmableSettingsManager));
            _beamWidthBasisTypeSubject = new Subject<BeamWidthBasisType>().DisposeWith(this);

            var changeServer = _programmableSettingsManager;
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                var router = new ProgrammableCalculationChangeRouter();
                router.BeamWidthBasisSettingsChange += _ => UpdateBasis();
                router.KnifeEdgeSettingsChange += _ => HandleSettingsChange(BeamWidthBasisType.KnifeEdge);
                // Smallest-aperture settings are tied to the PercentClip basis.
                router.SmallestApertureSettingsChange +=
                    _ => HandleSettingsChange(BeamWidthBasisType.PercentClip);
                router.SettingsDistribute += SettingsDistributed;

                // The router is unregistered when this object is disposed; registration and a
                // refresh follow.
                Disposable.Create(() => { changeServer.RemoveCallback(router); })
                          .DisposeWith(this);
                changeServer.AddCallback(router);
                changeServer.EventRefresh(router);
            }
        }

        /// <summary>
        /// Example: with KnifeEdge current, a knife-edge settings change sets the flag, and the
        /// next distribution emits KnifeEdge once. A smallest-aperture change in that state would
        /// be ignored.
        /// </summary>
        private void SettingsDistributed()
        {
            if(_hasChanges == false)
            {
                return;
            }

            _beamWidthBasisTypeSubject.OnNext(CurrentBasis);
            _hasChanges = false;
        }

        #region Implementation of IBeamWidthBasisNotifier

        public BeamWidthBasisType CurrentBasis { get; private set; }
        public IObservable<BeamWidthBasisType> CurrentBasisChange => _beamWidthBasisTypeSubject;
        #endregion

        #region Event Handlers
        private void HandleSettingsChange(BeamWidthBasisType type)
        {
            if(CurrentBasis == type)
            {
                _hasChanges = true;
            }
        }

        /// <summary>
        /// Re-reads the stored basis; an unchanged value leaves the flag alone. CurrentBasis starts
        /// at the enum's default value, so a stored basis equal to that default is not flagged as a
        /// change.
        /// </summary>
        private void UpdateBasis()
        {
            var settings =
                _programmableSettingsManager.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString());
            var type = settings.GetValue<BeamWidthBasisType>(BeamWidthBasisSettings.Basis.ToString());
            if(CurrentBasis == type)
            {
                return;
            }

            CurrentBasis = type;
            _hasChanges = true;
        }
        #endregion
    }
}
