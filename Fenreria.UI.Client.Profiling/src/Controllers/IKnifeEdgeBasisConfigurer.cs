/*
 * Configurer for the knife-edge basis that applies a configuration through Configure, exposes the
 * current one and its changes, and is disposable.
 */
using EvsaLix.Extensions.ValueTypes;
using System;

namespace Fenreria.UI.Client.Controllers
{
    public interface IKnifeEdgeBasisConfigurer : IBasisConfigurer, IDisposable
    {
        KnifeEdgeConfiguration CurrentConfiguration { get; }

        IObservable<KnifeEdgeConfiguration> CurrentConfigurationChange { get; }

        void Configure(KnifeEdgeConfiguration configuration);
    }
}
