/*
 * Contracts for one displayed result: its enabled state, both readable and observable, a toggle
 * command and whether toggling is allowed, display info, identifier, value, units, sort order,
 * preferred and override formats, and an indexer that returns a value by result name. A second
 * interface exposes a settable ResultDisplayCollection.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI.Views;
using ReactiveUI;

namespace EvsaLix.UI.Results
{
    public interface IResultDisplay : IVisibleAware, INotifyPropertyChanged
    {
        bool IsEnabled { get; }
        IObservable<bool> EnabledChange { get; }

        ICommand ToggleCommand { get; }

        bool AllowToggle { get; set; }

        ResultDisplayInfo DisplayInfo { get; }
        ResultValueIdentifier Identifier { get; }

        ResultDisplayValue Value { get; }

        string Units { get; }

        SortOrder SortOrder { get; set; }

        ResultDisplayValue this[string result] { get; }
        ResultDisplayFormat PreferredFormat { get; set; }
        ResultDisplayFormat OverrideFormat { get; set; }

        void Enable();
        void Disable();
    }

    public interface IResultDisplayCollectionized
    {
        ResultDisplayCollection Collection { get; set; }
    }
}
