/*
 * Presents a single result display and its result group as one object, so a view can bind to both
 * through one source. Members about the individual result (value, format, visibility, enabling)
 * are passed to the wrapped display, and group members (expansion, group names, group-wide
 * enabling) are passed to the group. Property-change notifications from both sources are raised
 * again as this wrapper's own. The subscriptions made in the constructor stay in place until
 * Dispose removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using EvsaLix.Results;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.Results
{
  public sealed class ResultDisplayWrapper : IResultDisplay, IChartableResult
  {
    private readonly IResultDisplay _resultDisplay;
    private readonly ResultGroup _resultGroup;

    /// <summary>
    /// Both arguments are checked before any event is subscribed, so a null argument throws
    /// ArgumentNullException without attaching a handler to the other source.
    /// </summary>
    public ResultDisplayWrapper(IResultDisplay        resultDisplay,
                                ResultGroup           resultGroup)
    {
      _resultDisplay = resultDisplay ?? throw new ArgumentNullException(nameof(resultDisplay));
      _resultGroup   = resultGroup   ?? throw new ArgumentNullException(nameof(resultGroup));

      (resultDisplay as INotifyPropertyChanged)!.PropertyChanged += ReNotifyOfPropertyChange;
      resultGroup.PropertyChanged                                += ReNotifyOfPropertyChange;
    }


    /// <summary>
    /// Null when the wrapped display does not implement IResultDisplayCollectionized.
    /// </summary>
    public ResultDisplayCollection Collection => (_resultDisplay as IResultDisplayCollectionized)?.Collection;


    public IReadOnlyList<IResultDisplay> AllResults => _resultGroup.AllResults;
    public string GroupDisplayName => _resultGroup.GroupDisplayName;

    public IReadOnlyList<IResultDisplay> EnabledResults => _resultGroup.EnabledResults;

    public bool IsExpanded
    {
      get => _resultGroup.IsExpanded;
      set => _resultGroup.IsExpanded = value;
    }

    public string GroupName => _resultGroup.GroupName;

    public EvsaLix.Extensions.ValueTypes.SortOrder GroupSortOrder
    {
      get => _resultGroup.GroupSortOrder;
      set => _resultGroup.GroupSortOrder = value;
    }

    public IObservable<IResultDisplay> ResultAdded => _resultGroup.ResultAdded;

    public IObservable<IResultDisplay> ResultRemoved => _resultGroup.ResultRemoved;

    /// <summary>
    /// Charting is offered only when the wrapped display implements IChartableResult and allows it;
    /// otherwise it is false.
    /// </summary>
    public bool AllowCharting => (_resultDisplay as IChartableResult)?.AllowCharting ?? false;

    /// <summary>
    /// Detaches the two handlers attached in the constructor. Until then, each source's event holds
    /// a reference to this wrapper, keeping it reachable for as long as that source is.
    /// </summary>
    public void Dispose()
    {
      ((INotifyPropertyChanged)_resultDisplay)!.PropertyChanged -= ReNotifyOfPropertyChange;
      ((INotifyPropertyChanged)_resultGroup)!.PropertyChanged   -= ReNotifyOfPropertyChange;
    }


    public event PropertyChangedEventHandler PropertyChanged;

    public ResultDisplayValue this[string result] => _resultDisplay[result];
    public ResultValueIdentifier Identifier => _resultDisplay.Identifier;
    public ResultDisplayInfo DisplayInfo => _resultDisplay.DisplayInfo;

    public bool IsVisible
    {
      get => _resultDisplay.IsVisible;
      set => _resultDisplay.IsVisible = value;
    }

    public ResultDisplayFormat OverrideFormat
    {
      get => _resultDisplay.OverrideFormat;
      set => _resultDisplay.OverrideFormat = value;
    }

    public ResultDisplayFormat PreferredFormat
    {
      get => _resultDisplay.PreferredFormat;
      set => _resultDisplay.PreferredFormat = value;
    }

    public Extensions.ValueTypes.SortOrder SortOrder
    {
      get => _resultDisplay.SortOrder;
      set => _resultDisplay.SortOrder = value;
    }

    public string Units => _resultDisplay.Units;

    public ResultDisplayValue Value => _resultDisplay.Value;

    public IObservable<bool> VisibleChange => _resultDisplay.VisibleChange;

    public bool AllowToggle
    {
      get => _resultDisplay.AllowToggle;
      set => _resultDisplay.AllowToggle = value;
    }

    public IObservable<bool> EnabledChange => _resultDisplay.EnabledChange;

    public bool IsEnabled => _resultDisplay?.IsEnabled ?? false;
    public ICommand ToggleCommand => _resultDisplay.ToggleCommand;

    /// <summary>
    /// Enable and Disable act only on the wrapped display; EnableAllResults and DisableAllResults
    /// below act on the whole group.
    /// </summary>
    public void Disable() { _resultDisplay.Disable(); }

    public void Enable() { _resultDisplay.Enable(); }


    public void DisableAllResults() { _resultGroup.DisableAllResults(); }

    public void EnableAllResults() { _resultGroup.EnableAllResults(); }

    /// <summary>
    /// The event arguments are passed on unchanged with this wrapper as the sender, so subscribers
    /// see the property name raised by the display or the group and cannot tell which one it came
    /// from.
    /// </summary>
    private void ReNotifyOfPropertyChange(object sender, PropertyChangedEventArgs args)
    {
      PropertyChanged?.Invoke(this, args);
    }

    public override string ToString() { return _resultDisplay.ToString(); }
  }
}
