/*
 * Runs Ultracal by forcing or toggling it, and reports progress, running state, SNR and errors.
 * RequestBlockBeam and BeamBlocked are Unit signals around blocking the beam.
 */
using EvsaLix;
using System;
using System.Reactive;

namespace Fenreria.UI.Client.Controllers
{
    public interface IUltracalController
    {
        IObservable<Progress> UltracalProgressChange { get; }

        Progress UltracalProgress { get; }

        bool IsUltracalInProcess { get; }

        IObservable<bool> UltracalInProcessChange { get; }

        IObservable<Unit> RequestBlockBeam { get; }

        IObservable<Unit> BeamBlocked { get; }

        double SNR { get; }

        IObservable<double> SNRChange { get; }

        IObservable<Exception> Error { get; }

        void ForceUltracal();

        void ToggleUltracal();


    }

}
