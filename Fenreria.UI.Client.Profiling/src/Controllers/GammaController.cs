/*
 * Mirrors the raw data source's gamma in a cached Gamma property and treats values within 0.005 of
 * it as unchanged. The change stream is built only when the source implements
 * ISupportServerChange; otherwise GammaChange stays null and Gamma stays 0.
 */
using EvsaLix.Extensions;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Controllers
{
    public class GammaController : DisposableBase, IGammaController
    {
        private readonly IRawDataSource _rawDataSource;

        public GammaController(IRawDataSource rawDataSource)
        {
            _rawDataSource = rawDataSource ?? throw new ArgumentNullException(nameof(rawDataSource));

            if (rawDataSource is ISupportServerChange server)
            {
                var router = new GammaRouter(nameof(GammaController));
                // StartWith seeds the cache with the source's current gamma when the stream
                // connects. Where then drops values within 0.005 of the cache, and Do stores the
                // rest; for example, with 2.2 cached, 2.204 is dropped and 2.21 passes.
                var gammaChange = router.ObserveGammaChange()
                    .StartWith(_rawDataSource.Gamma)
                    .Where(IsGammaDifferent)
                    .Do(g => Gamma = g)
                    .Publish();

                gammaChange.Connect()
                    .DisposeWith(this);

                GammaChange = gammaChange;

                server.AddCallback(router);
                Disposable.Create(() => server.RemoveCallbackSafe(router))
                    .DisposeWith(this);

                // Refresh comes after both Connect and AddCallback, so refreshed values pass
                // through the filter and update Gamma.
                server.EventRefresh(router);
            }
        }

        public IObservable<double> GammaChange { get; }

        public double Gamma { get; private set; }

        public void ChangeGamma(double gamma)
        {
            // Compares against the cached Gamma, which only changes when the source reports a
            // change back through the router.
            if (IsGammaDifferent(gamma))
            {
                _rawDataSource.Gamma = gamma;
            }
        }

        private bool IsGammaDifferent(double gamma)
        {
            // The comparison is strict, so a difference of exactly 0.005 counts as unchanged.
            return Math.Abs(Gamma - gamma) > 0.005;
        }
    }
}
