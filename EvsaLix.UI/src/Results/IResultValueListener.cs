/*
 * Listens to one result value, exposing it as a nullable double and as an object, along with its
 * enabled and pass/fail states, each of them observable. It also offers a failure message, enable
 * and disable calls, and formatted output.
 */
using System;
using EvsaLix.Extensions;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    public interface IResultValueListener : INotifyDisposed
    {
        object OValue { get; }
        IObservable<object> OValueChange { get; }

        bool IsEnabled { get; }
        IObservable<bool> IsEnabledChange { get; }

        PassFail PassFail { get; }
        IObservable<PassFail> PassFailChange { get; }

        string FailureMessage { get; }

        double? Value { get; }
        IObservable<double?> ValueChange { get; }

        ResultValueIdentifier Identifier { get; }

        void Disable();
        void Enable();

        string GetFormattedValue();
    }
}
