/*
 * Exposes an ultracal device as observable state. A router registered as a callback on the device
 * turns its events into streams for in-process state, SNR, progress and failures. A second router
 * turns beam detection events into block-beam requests and blocked notifications. The constructor
 * mirrors the latest in-process, SNR and progress values into properties, and disposal removes
 * both callbacks along with those subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix;
using EvsaLix.Extensions;
using EvsaLix.UI;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Class that controls the Ultracal.
    /// </summary>
    public class UltracalController : DisposableBase, IUltracalController
    {
        #region Fields

        readonly IUltracal _ultracal;

        #endregion

        #region Constructor
        
        public UltracalController(IUltracal ultracal)
        {
            _ultracal = ultracal ?? throw new ArgumentNullException(nameof(ultracal));

            UltracalRouter router = new UltracalRouter();

            UltracalInProcessChange = router.ObserveInProcessChange();
            // Keeps IsUltracalInProcess in step with the stream until the controller is disposed.
            UltracalInProcessChange.Subscribe(inProcess => IsUltracalInProcess = inProcess).DisposeWith(this);

            // The device's SNR is read only when a run ends (in-process turns false), because the
            // SNR property is only valid outside a run.
            SNRChange = UltracalInProcessChange.Where(inProcess => !inProcess).Select(_ => ultracal.SNR);
            SNRChange.Subscribe(snr => SNR = snr).DisposeWith(this);

            // Progress is reset to empty when a run starts and forced to 100% when it ends. In
            // between, each five-frames event reports the device's PercentAveraged, so a value of
            // 40 becomes 40%.
            IObservable<Progress> ultracalInProcessProgressChange = UltracalInProcessChange.Where(v => v).Select(_ => Progress.Empty);
            IObservable<Progress> ultracalNotInProcessProgressChange = UltracalInProcessChange.Where(v => !v).Select(_ => Progress.FromPercentage(100));
            UltracalProgressChange = router.ObserveFiveFrames().Select(_ => Progress.FromPercentage(_ultracal.PercentAveraged))
                .Merge(ultracalInProcessProgressChange)
                .Merge(ultracalNotInProcessProgressChange);

            UltracalProgressChange.Subscribe(p => UltracalProgress = p).DisposeWith(this);

            // Each failure event becomes a new UltracalException carrying the resource message.
            // Nothing here subscribes, so only external subscribers see these.
            Error = router.ObserveFailure().Select(_ => new UltracalException(SPResource.UltracalFailureMessage));

            ultracal.AddCallback(router);
            ultracal.EventRefresh(router);

            Disposable.Create(() => ultracal.RemoveCallback(router)).DisposeWith(this);

            var beamDetectionRouter = new UltracalBeamDetectionRouter();
            IObservable<bool> beamDetectionChange = beamDetectionRouter.ObserveBeamDetectionChange();
            // A block is requested only when detection reports an unblocked beam while a run is in
            // process. The in-process check reads the device at the moment of the event.
            RequestBlockBeam = beamDetectionChange
                .Where(blocked => ultracal.UltracalInProcess && !blocked)
                .Select(_ => Unit.Default);
            BeamBlocked = beamDetectionChange
                .Where(blocked => blocked)
                .Select(_ => Unit.Default);

            ultracal.AddCallback(beamDetectionRouter);
            ultracal.EventRefresh(beamDetectionRouter);

            Disposable.Create(() => ultracal.RemoveCallback(beamDetectionRouter)).DisposeWith(this);
        }

        #endregion

        #region Properties

        public IObservable<Unit> RequestBlockBeam { get; }

        /// <summary>
        /// Flags whether the calibration is in process or not.
        /// </summary>
        public bool IsUltracalInProcess { get; private set; }

        /// <summary>
        /// SNR value, only valid if ultracal is not in process.
        /// </summary>
        public double SNR { get; private set; }

        public IObservable<double> SNRChange { get; }

        /// <summary>
        /// Flags whether the calibration is in process or not.
        /// </summary>
        public IObservable<bool> UltracalInProcessChange { get; }

        /// <summary>
        /// Percent averaged, only valid if ultracal is started.
        /// </summary>
        public Progress UltracalProgress { get; private set; }

        /// <summary>
        /// Percent averaged, only valid if ultracal is started.
        /// </summary>
        public IObservable<Progress> UltracalProgressChange { get; }

        public IObservable<Unit> BeamBlocked { get; }

        public IObservable<Exception> Error { get; }

        #endregion

        #region Methods

        public void ForceUltracal()
        {
            // Forcing a blocked beam outside a run is rejected. If the beam is already blocked,
            // the call does nothing.
            if (!_ultracal.UltracalInProcess)
            {
                throw new InvalidOperationException("Ultracal must be in progress in order to force a blocked beam.");
            }

            if (_ultracal.BeamBlocked)
            {
                return;
            }

            _ultracal.BeamBlocked = true;
        }

        public void ToggleUltracal()
        {
            // Starting and stopping are both delegated to the device's single toggle.
            _ultracal.ToggleStart();
        }

        #endregion
    }
}
