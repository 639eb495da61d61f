/*
 * Holds the gamma value, which is changed through ChangeGamma and observed through GammaChange.
 */
using System;

namespace Fenreria.UI.Client.Controllers
{
    public interface IGammaController
    {
        IObservable<double> GammaChange { get; }

        double Gamma { get; }

        void ChangeGamma(double gamma);
    }
}
