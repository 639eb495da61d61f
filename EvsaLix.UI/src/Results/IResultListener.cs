/*
 * Extends a result value listener with naming and presentation data: display name, ISO flag and
 * reference, name, units and aperture name, with observables for display name, ISO and units
 * changes.
 */
using System;
using EvsaLix.Extensions;

namespace EvsaLix.UI.Results
{
    public interface IResultListener : IResultValueListener
    {
        string DisplayName { get; }
        IObservable<string> DisplayNameChange { get; }

        bool IsIso { get; }
        IObservable<Tuple<bool, string>> IsoChange { get; }

        string IsoReference { get; }

        string Name { get; }

        string Units { get; }
        IObservable<string> UnitsChange { get; }
        string ApertureName { get; }
        bool IncludeParitionInDisplayName { get; set; }
    }
}
