using System;
using System.Reactive;
using System.Threading.Tasks;

namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// The source of one profile (a cut through the beam) and of the location of that cut; it
    /// delivers only while enabled.
    /// </summary>
    public interface IProfileDisplayAdapter : IDisposable
    {
        double TranslatedLocation { get; }

        IObservable<double> TranslatedLocationChange { get; }

        string LocationUnits { get; }

        IObservable<string> LocationUnitsChange { get; }

        /// <summary>
        /// Fires after the profile returned by GetProfile has been replaced.
        /// </summary>
        IObservable<Unit> ProfileChange { get; }

        Task Enable();

        Task Disable();

        ReadOnlySpan<ProfileValue> GetProfile();
    }
}
