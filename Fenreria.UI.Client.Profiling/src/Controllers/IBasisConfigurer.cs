/*
 * Disposable configurer for one beam width basis type that is enabled on demand and publishes
 * enabled state changes as an observable.
 */
using System;
using EvsaLix.Results;

namespace Fenreria.UI.Client.Controllers
{
    public interface IBasisConfigurer : IDisposable
    {
        BeamWidthBasisType BasisType { get; }

        bool IsEnabled { get; }

        IObservable<bool> EnabledChange { get; }

        void Enable();
    }
}
