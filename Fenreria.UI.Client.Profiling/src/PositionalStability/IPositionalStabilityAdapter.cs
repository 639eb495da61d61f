/*
 * Beam display adapter for positional stability that exposes a peak value and loads, saves and
 * resets its data through streams.
 */
namespace Fenreria.UI.Client.PositionalStability
{
    using System;
    using System.IO;
    using EvsaLix.UI;
    using EvsaLix.UI.Adapters;

    public interface IPositionalStabilityAdapter : IDisposable, IBeamDisplayAdapter, IAsyncSubscribable
    {
        int Peak { get; }
        void Load(Stream stream);
        void Reset();
        void Save(Stream stream);
    }
}
