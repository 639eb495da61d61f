/*
 * Keeps a keyed, name-unique cache of result groups and exposes it to the UI as a list sorted by
 * each group's sort order. It also stores per-group and per-result view state (expanded, enabled),
 * the shared number format and the column widths in settings nodes from the persister selector.
 * Attaching a group creates its settings subscriptions and keeps them in keyed disposables, so
 * detaching or removing the group, or disposing the collection, tears them down. The preferred
 * format is kept two-way in step with the decimal-places and notation properties, and each change
 * is pushed to every result.
 */
namespace EvsaLix.UI.Results;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;

using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;

using ReactiveUI;

/// <summary>
/// View model for the results panel; a group belongs to it from attach until detach, and the
/// group's Collection property points back here for that time.
/// </summary>
public class ResultDisplayCollection:ViewModelBase, IVisibleAware
{
    /// <summary>
    /// Setting keys used under the workspace node; the notation key stores the selected notation
    /// option.
    /// </summary>
    private const String FORMAT_SCIENTIFIC_NOTATIONKEY = "FormatScientificNotation";

    private const String FORMAT_DECIMAL_PLACES_KEY = "FormatDecimalPlaces";

    private const String RESULT_NAME_COLUMN_WIDTH_KEY = "ResultNameColumnWidth";

    private const String RESULT_VALUE_COLUMN_WIDTH_KEY = "ResultValueColumnWidth";

    private const String RESULT_UNIT_COLUMN_WIDTH_KEY = "ResultUnitColumnWidth";

    /// <summary>
    /// Per-group subscriptions (settings node and ResultAdded/ResultRemoved handlers), disposed
    /// together when that group is detached.
    /// </summary>
    private readonly KeyedCompositeDisposable<ResultGroup> _groupDisposables;

    private readonly SourceCache<ResultGroup, String> _groups;

    /// <summary>
    /// Per-result Enabled setting subscriptions, disposed when the result is removed or its group
    /// is detached.
    /// </summary>
    private readonly KeyedCompositeDisposable<IResultDisplay> _resultsDisposables;

    /// <summary>
    /// UI-bound, sorted view of the cache; this is what Groups exposes.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ResultGroup> _sortedGroups;

    private static readonly ResultDisplayFormat DefaultFormat = new(3, ResultValueNotation.Decimal);

    private Int32 _formatDecimalPlaces;

    private Boolean _isVisible;

    private OptionListTwoWayProperty<ResultValueNotation> _notation;

    private ResultDisplayFormat _preferredFormat;

    private Double _resultNameColumnWidth;

    private Double _resultUnitColumnWidth;

    private Double _resultValueColumnWidth;

    /// <summary>
    /// Setup order matters: ConfigureDisplaySettings runs last because the PreferredFormat setter
    /// edits the cache, and _notation stays null until that call.
    /// </summary>
    public ResultDisplayCollection(IPersisterSelector persisterSelector)
    {
        this.PersisterSelector = persisterSelector ?? throw new ArgumentNullException(nameof(persisterSelector));

        this._groupDisposables = new KeyedCompositeDisposable<ResultGroup>();
        this._resultsDisposables = new KeyedCompositeDisposable<IResultDisplay>();

        this._groups = new SourceCache<ResultGroup, String>(g => g.GroupName);

        // AutoRefresh re-sorts when a group's GroupSortOrder changes, throttled, and the sorted
        // list is bound on the UI scheduler.
        this._groups.Connect()
            .AutoRefresh(x => x.GroupSortOrder, propertyChangeThrottle: UI.Rx.ChangeThrottleTime, scheduler: UI.Rx.Schedulers.Throttler)
            .Sort(SortExpressionComparer<ResultGroup>.Ascending(c => c.GroupSortOrder))
            .ObserveOnUIScheduler()
            .Bind(out this._sortedGroups, 25)
            .Subscribe()
            .DisposeWith(this);

        // Disposing the collection also disposes any group and result subscriptions still held.
        Disposable.Create(
            () => 
            {
                this._groupDisposables.DisposeAll();
            })
            .DisposeWith(this);

        Disposable.Create(
            () => 
            {
                this._resultsDisposables.DisposeAll();
            })
            .DisposeWith(this);

        this.ConfigureDisplaySettings();
    }

    public IReadOnlyList<OptionDescriptor<ResultValueNotation>> NotationOptions => this._notation.Options;

    public Int32 FormatDecimalPlaces
    {
        get => this._formatDecimalPlaces;
        set => this.UpdateProperty(ref this._formatDecimalPlaces, value, FORMAT_DECIMAL_PLACES_KEY);
    }

    protected IPersisterSelector PersisterSelector { get; }

    /// <summary>
    /// Not persisted by itself; its decimal places and notation are stored through their own
    /// properties. Setting it overwrites the format of every result in every cached group.
    /// </summary>
    public ResultDisplayFormat PreferredFormat
    {
        get => this._preferredFormat;
        set
        {
            this.UpdateProperty(ref this._preferredFormat, value);

            this._groups.Edit(
                s =>
                {
                    foreach(var result in s.Items.SelectMany(g => g.AllResults))
                    {
                        result.PreferredFormat = value;
                    }
                });
        }
    }

    public OptionDescriptor<ResultValueNotation> SelectedNotation => this._notation.SelectedOption.Value;

    public Double ResultNameColumnWidth
    {
        get => this._resultNameColumnWidth;
        set => this.UpdateProperty(ref this._resultNameColumnWidth, value, RESULT_NAME_COLUMN_WIDTH_KEY);
    }

    public Double ResultValueColumnWidth
    {
        get => this._resultValueColumnWidth;
        set => this.UpdateProperty(ref this._resultValueColumnWidth, value, RESULT_VALUE_COLUMN_WIDTH_KEY);
    }

    public Double ResultUnitColumnWidth
    {
        get => this._resultUnitColumnWidth;
        set => this.UpdateProperty(ref this._resultUnitColumnWidth, value, RESULT_UNIT_COLUMN_WIDTH_KEY);
    }

    public IReadOnlyList<ResultGroup> Groups => this._sortedGroups;

    public Boolean IsVisible
    {
        get => this._isVisible;
        set => this.UpdateProperty(ref this._isVisible, value);
    }

    /// <summary>
    /// WhenAnyValue emits the current IsVisible on subscribe and then each change.
    /// </summary>
    public IObservable<Boolean> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

    public void AddGroup(ResultGroup resultGroup)
    {
        this.AddGroups(resultGroup);
    }

    /// <summary>
    /// A group whose name is already cached is skipped: the existing instance stays and the new one
    /// is neither added nor attached.
    /// </summary>
    public void AddGroups(IEnumerable<ResultGroup> groups)
    {
        if(groups == null)
        {
            throw new ArgumentNullException(nameof(groups));
        }

        this._groups.Edit(
            (s) =>
            {
                foreach(var group in groups)
                {
                    s.Lookup(group.GroupName)
                        .ValueOr(
                            () =>
                            {
                                s.AddOrUpdate(group);

                                this.AttachToGroup(group);

                                return group;
                            });
                }
            });
    }

    public void AddGroups(params ResultGroup[] groups)
    {
        this.AddGroups(groups.ToList());
    }

    /// <summary>
    /// Each group is detached before the cache is cleared, so its settings subscriptions and result
    /// subscriptions are disposed and its Collection is reset.
    /// </summary>
    public void ClearGroups()
    {
        // Detach all result groups
        this._groups.Items.ForEach(this.DetachGroup);

        this._groups.Clear();
    }

    /// <summary>
    /// Runs action on every result that passes resultFilter inside groups that pass groupFilter,
    /// all within edits of the group cache and each group's result source.
    /// </summary>
    public void FindAndUpdateResults(Func<ResultGroup, Boolean> groupFilter, Func<IResultDisplay, Boolean> resultFilter, Action<IResultDisplay, ResultGroup> action)
    {
        void DoAction(ResultGroup group, IEnumerable<IResultDisplay> results)
        {
            // Only bother with the filtered results
            results
                .Where(resultFilter)
                .ForEach(
                    r =>
                    {
                        action(r, group);
                    });
        }

        void Execute(ISourceUpdater<ResultGroup, String> s)
        {
            // Only bother with the filtered groups
            foreach(var group in s.Items.Where(groupFilter))
            {
                // Results are copied with ToList, so the action works over a snapshot rather than
                // the live items of the source being edited.
                group.ResultsSource.Edit(
                    gs => DoAction(group, gs.Items.ToList()));
            }
        }

        this._groups.Edit(Execute);
    }

    /// <summary>
    /// An unknown name does nothing. Otherwise the group is removed from the cache first, then
    /// detached outside the edit.
    /// </summary>
    public void RemoveGroup(String groupName)
    {
        ResultGroup? removedGroup = null;

        this._groups.Edit(
            (s) =>
            {
                var removedResult = s.Lookup(groupName);
                if(removedResult != Optional<ResultGroup?>.None)
                {
                    s.RemoveKey(removedResult.Value.GroupName);

                    removedGroup = removedResult.Value;
                }
            });

        if(removedGroup == null)
        {
            return;
        }

        this.DetachGroup(removedGroup);

        foreach(var r in removedGroup.AllResults)
        {
            this._resultsDisposables.Dispose(r);
        }

        removedGroup.Collection = null;
    }

    public void RemoveGroup(ResultGroup group)
    {
        this.RemoveGroup(group.GroupName);
    }

    public void SendCopiedToClipboardSnackbarMessage()
    {
        this.UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(SPResource.ResultsCopiedMessage));
    }

    /// <summary>
    /// Returns null when no group has this name; nothing is added.
    /// </summary>
    protected ResultGroup? FindGroup(String groupName)
    {
        ResultGroup? group = null;

        this._groups.Edit(
            s =>
            {
                var resultGroup = s.Lookup(groupName);

                group = resultGroup.ValueOrDefault();
            });

        return group;
    }

    /// <summary>
    /// The factory runs only when the name is absent, and its group is stored under its own
    /// GroupName, not under groupName. Example: asking for "A" with a factory that builds "B" adds
    /// "B", and a later call for "A" runs the factory again.
    /// </summary>
    protected ResultGroup? FindOrAddGroup(String groupName, Func<ResultGroup> createResultGroup)
    {
        ResultGroup? group = null;

        this._groups.Edit(
            (s) =>
            {
                var resultGroup = s.Lookup(groupName);

                group = resultGroup.ValueOr(
                    () =>
                    {
                        var g = createResultGroup();

                        s.AddOrUpdate(g);

                        this.AttachToGroup(g);

                        return g;
                    });
            });

        return group;
    }

    /// <summary>
    /// Returns null when resultGroup is null. Otherwise it returns the result with this identifier,
    /// creating and adding one via the factory when absent.
    /// </summary>
    protected static IResultDisplay? FindOrAddResult(ResultGroup? resultGroup, ResultValueIdentifier resultIdentifier, Func<IResultDisplay> createResultDisplay)
    {
        IResultDisplay? resultDisplay = null;

        if(resultGroup != null)
        {
            resultGroup.ResultsSource.Edit(
                gs =>
                {
                    var resultResult = gs.Lookup(resultIdentifier);

                    resultDisplay = resultResult
                        .ValueOr(
                            () =>
                            {
                                IResultDisplay display = createResultDisplay();

                                gs.AddOrUpdate(display);

                                return display;
                            });
                });
        }
        else
        {
            // Reached only when resultGroup is null, so no result is found and null is returned.
            var results = resultGroup?.AllResults.ToList();
            resultDisplay = results?.Find(r => r.Identifier == resultIdentifier);
        }

        return resultDisplay;
    }

    /// <summary>
    /// Fast path: an existing result is returned without awaiting and cast to T, so a stored
    /// display of another type throws.
    /// </summary>
    protected static ValueTask<T?> FindOrAddResult<T>(ResultGroup resultGroup, ResultValueIdentifier resultIdentifier, Func<Task<T>> createResultDisplay)
        where T : class, IResultDisplay
    {
        return resultGroup.ResultsSource.Lookup(resultIdentifier)
            .Match(
                r => new ValueTask<T?>((T)r),
                async () =>
                {
                    var actualResultDisplay = default(T);

                    // The factory is awaited outside the edit, so another caller may add the same
                    // identifier meanwhile; the lookup is repeated inside the edit to catch that.
                    var newResultDisplay = await createResultDisplay().ConfigureAwait(false);

                    resultGroup.ResultsSource.Edit(
                        (gs) =>
                        {
                            var resultResult = gs.Lookup(resultIdentifier);

                            actualResultDisplay = (T?)resultResult
                                .Match(
                                    v => (IResultDisplay?)v,
                                    () =>
                                    {
                                        gs.AddOrUpdate(newResultDisplay);

                                        return (IResultDisplay?)newResultDisplay;
                                    });
                        });

                    // If another instance was reported as being added, i.e. it was added after the src cache lookup call above.
                    if(!ReferenceEquals(actualResultDisplay, newResultDisplay))
                    {
                        // Dispose unused display
                        await newResultDisplay.TryDisposeAsync().ConfigureAwait(false);
                    }

                    // Either the newly added display or the one that won the race; the latter is
                    // cast to T.
                    return actualResultDisplay;
                });
    }

    /// <summary>
    /// Settings node "Results/&lt;GroupName&gt;"; an override returning null makes AttachToGroup
    /// skip all persistence for that group.
    /// </summary>
    protected virtual ISubscribableState? GetGroupNodeSubscription(ResultGroup group)
    {
        var groupNode = this.PersisterSelector.Setup.Subscribe(SettingPath.Create("Results", group.GroupName));

        return groupNode;
    }

    protected virtual ISubscribableState? GetResultWindowSubscription()
    {
        var windowNode = this.PersisterSelector.Setup.Subscribe(SettingPath.Create("Results", "Workspace"));

        return windowNode;
    }

    /// <summary>
    /// Passed as the default for the persisted Enabled setting of a result with no stored value;
    /// subclasses can override it per result.
    /// </summary>
    protected virtual Boolean IsResultEnabledByDefault(IResultDisplay resultDisplay)
    {
        return false;
    }

    /// <summary>
    /// Requires a group not yet attached: subscriptions are added under the group's key, and
    /// Collection is set to this whether or not a settings node exists.
    /// </summary>
    private void AttachToGroup(ResultGroup resultGroup)
    {
        var groupNode = this.GetGroupNodeSubscription(resultGroup);

        // Each Subscribe below ties a named setting to an observable of the live value and a
        // callback that applies a stored value; the last argument is the default.
        if(groupNode != null)
        {
            // Restore the Expanded state of the group
            groupNode.Subscribe(
                "Expanded",
                resultGroup.WhenAnyValue(x => x.IsExpanded)
                    .ObserveOnTaskScheduler(),
                (expanded) =>
                {
                    resultGroup.IsExpanded = expanded;
                },
                true);

            // The node itself is kept with the group's disposables so DetachGroup disposes it.
            this._groupDisposables.AddDisposable(resultGroup, groupNode);

            var resultAddDisposable = resultGroup.ResultAdded.Subscribe(
                (r) =>
                {
                    // Child node named "<ResultName>_<ApertureName>" with outer underscores
                    // trimmed: name "Area" and empty aperture gives "Area_" then "Area".
                    var resultSubscription = groupNode.Subscribe(
                        SettingPath.Create(String.Format("{0}_{1}", r.Identifier.ResultIdentifier.Name, r.Identifier.ApertureName).Trim('_')));

                    resultSubscription.Subscribe(
                        "Enabled",
                        r.WhenAnyValue(x => x.IsEnabled),
                        (enabled) =>
                        {
                            // Enable or Disable is called only when the stored value differs from
                            // the current state, so re-applying an unchanged value does nothing.
                            if(enabled && !r.IsEnabled)
                            {
                                r.Enable();
                            }
                            else if(!enabled && r.IsEnabled)
                            {
                                r.Disable();
                            }
                        },
                        this.IsResultEnabledByDefault(r));

                    this._resultsDisposables.AddDisposable(r, resultSubscription);

                    // When we add the result add it with the preferred format
                    r.PreferredFormat = this.PreferredFormat;
                });

            var resultRemoveDisposable = resultGroup.ResultRemoved.Subscribe(
                (r) =>
                {
                    this._resultsDisposables.Dispose(r);
                });

            this._groupDisposables.AddDisposable(resultGroup, resultAddDisposable);
            this._groupDisposables.AddDisposable(resultGroup, resultRemoveDisposable);
        }

        resultGroup.Collection = this;
    }

    /// <summary>
    /// Order: a default format first, then the notation property restored from settings, then the
    /// format rebuilt with that notation, then the two-way bindings, and last the decimal places
    /// and widths from settings.
    /// </summary>
    private void ConfigureDisplaySettings()
    {
        // Initialise the preferred format default
        this.PreferredFormat = DefaultFormat;

        // Settings node "Results/Workspace", disposed with this collection.
        var windowSubscription = this.GetResultWindowSubscription()
            .DisposeWith(this);

        // Set up the notation properties
        this._notation = this.GetPropertyForOptionListState(
            x => x.SelectedNotation,
            new List<OptionDescriptor<ResultValueNotation>>() { new(ResultValueNotation.Decimal, SPResource.Decimal, "Decimal Notation"), new(ResultValueNotation.Scientific, SPResource.Scientific, "Scientific Notation") },
            FORMAT_SCIENTIFIC_NOTATIONKEY,
            windowSubscription,
            this.PreferredFormat.Notation);

        // Initialise the preferred format with values from persisted settings
        this.PreferredFormat = new ResultDisplayFormat(this.PreferredFormat.DecimalPlaces, this._notation.SelectedOption.Value.Option);

        // Make the bindings between the format and layout properties
        this.WhenAnyValue(x => x.PreferredFormat)
            .Subscribe(
                (format) =>
                {
                    // A null format falls back to the default notation and decimal places.
                    this.SelectNotation(format?.Notation ?? DefaultFormat.Notation);
                    this.FormatDecimalPlaces = format?.DecimalPlaces ?? DefaultFormat.DecimalPlaces;
                })
            .DisposeWith(this);

        // Apply results format changes (notation and decimal places)
        this.WhenAnyValue(x => x.FormatDecimalPlaces)
            .CombineLatest(this.WhenAnyValue(x => x.SelectedNotation), (decimalPlaces, scientificNotation) => new ResultDisplayFormat(decimalPlaces, scientificNotation.Option))
            .DebounceUserInput()
            .ObserveOnTaskScheduler()
            .Subscribe(
                (format) =>
                {
                    this.PreferredFormat = format;
                })
            .DisposeWith(this);

        // Configure the node subscriptions for settings
        windowSubscription.Subscribe(FORMAT_DECIMAL_PLACES_KEY, this.WhenAnyValue(x => x.FormatDecimalPlaces), (places) => this.FormatDecimalPlaces = places, DefaultFormat.DecimalPlaces);
        // Column widths default to 120 for names and 60 for values and units when nothing is
        // stored.
        windowSubscription.Subscribe(RESULT_NAME_COLUMN_WIDTH_KEY, this.WhenAnyValue(x => x.ResultNameColumnWidth), (width) => this.ResultNameColumnWidth = width, 120);
        windowSubscription.Subscribe(RESULT_VALUE_COLUMN_WIDTH_KEY, this.WhenAnyValue(x => x.ResultValueColumnWidth), (width) => this.ResultValueColumnWidth = width, 60);
        windowSubscription.Subscribe(RESULT_UNIT_COLUMN_WIDTH_KEY, this.WhenAnyValue(x => x.ResultUnitColumnWidth), (width) => this.ResultUnitColumnWidth = width, 60);
    }

    /// <summary>
    /// Disposes the group's own subscriptions, then each of its results' Enabled subscriptions, and
    /// clears the back-reference.
    /// </summary>
    private void DetachGroup(ResultGroup resultGroup)
    {
        this._groupDisposables.Dispose(resultGroup);

        foreach(var r in resultGroup.AllResults)
        {
            this._resultsDisposables.Dispose(r);
        }

        resultGroup.Collection = null;
    }

    /// <summary>
    /// An unlisted notation falls back to the Decimal option, and to null if that option is also
    /// absent.
    /// </summary>
    private void SelectNotation(ResultValueNotation notation)
    {
        var notationProperty = this._notation.SelectedOption;

        notationProperty.Value = this._notation.Options.FirstOrDefault(o => o.Option == notation) ?? this._notation.Options.FirstOrDefault(o => o.Option == ResultValueNotation.Decimal);
    }
}
