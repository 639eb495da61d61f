/*
 * Configurer for the percent-clip basis, exposing the current clip, its changes and a Configure
 * method.
 */
using EvsaLix.Extensions.ValueTypes;
using System;

namespace Fenreria.UI.Client.Controllers
{

    public interface IPercentClipBasisConfigurer : IBasisConfigurer, IDisposable
    {
        PercentClip CurrentClip { get; }

        IObservable<PercentClip> CurrentClipChange { get; }

        void Configure(PercentClip clip);
    }
}
