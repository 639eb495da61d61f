using System;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// Provides raw or translated listeners per result; displayed marks whether the listener feeds
    /// a visible display.
    /// </summary>
    public interface IResultDisplayProvider
    {
        IObservable<System.Reactive.Unit> ResultsCalculated { get; }

        IResultListener GetListener(ResultValueIdentifier resultValueIdentifier, bool displayed);
        ITranslatedResultListener GetTranslatedListener(ResultValueIdentifier resultValueIdentifier, bool displayed);
    }
}
