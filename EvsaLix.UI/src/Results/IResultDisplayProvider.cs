using System;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// Provides raw or translated listeners per result; displayed marks whether the listener feeds
    /// a visible display. Unless told, a raw listener feeds none (its value is computed with) and
    /// a translated one feeds one.
    /// </summary>
    public interface IResultDisplayProvider
    {
        IObservable<System.Reactive.Unit> ResultsCalculated { get; }

        IResultListener GetListener(ResultValueIdentifier resultValueIdentifier, bool displayed = false);
        ITranslatedResultListener GetTranslatedListener(ResultValueIdentifier resultValueIdentifier, bool displayed = true);
    }
}
