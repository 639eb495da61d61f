namespace EvsaLix.UI.Results
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using EvsaLix.Results;
    using EvsaLix.UI.ViewModels;
    using DynamicData;
    using DynamicData.Binding;
    using DynamicData.Kernel;
    using ReactiveUI;
    using Extensions.ValueTypes;
    using ViewModels;
    using Views;

    /// <summary>
    /// Represents a group of results.
    /// </summary>
    public class ResultGroup : ViewModelBase, IEquatable<ResultGroup>
    {
        #region Fields

        // The cache of sorted results.
        private readonly ReadOnlyObservableCollection<IResultDisplay> _allSortedResults;

        // Whether or not all results are enabled.
        private readonly ObservableAsPropertyHelper<bool?> _areAllResultsEnabled;

        // The display information for the group.
        private readonly ResultGroupDisplayInfo _displayInfo;

        // The cache of enabled results.
        private readonly ReadOnlyObservableCollection<IResultDisplay> _enabledResults;

        // The identifier.
        private readonly string _id;

        // The collection the results for this group is attached to.
        private ResultDisplayCollection _collection;

        // Whether or not the group is visible (actual).
        private readonly ReadOnlyProperty<bool> _isActuallyVisible;

        // Whether or not the group is expanded.
        private bool _isExpanded;

        // Whether or not the group is visible (simple toggle).
        private bool _isVisible;

        // The sort order.
        private SortOrder _sortOrder;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultGroup" /> class.
        /// </summary>
        /// <param name="displayInfo">The display information.</param>
        /// <param name="results">A collection of results for the group.</param>
        public ResultGroup(ResultGroupDisplayInfo displayInfo, params IResultDisplay[] results)
            : this(displayInfo, results.ToList())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultGroup" /> class.
        /// </summary>
        /// <param name="displayInfo">The display information.</param>
        /// <param name="results">A collection of results for the group.</param>
        public ResultGroup(ResultGroupDisplayInfo displayInfo, IEnumerable<IResultDisplay> results)
        {
            // A fresh id per instance gives each group its own identity for Equals and
            // GetHashCode.
            _id = Guid.NewGuid()
                .ToString();

            _displayInfo = displayInfo ?? throw new ArgumentNullException(nameof(displayInfo));

            // Results are keyed by Identifier, so the group holds at most one result per
            // identifier.
            ResultsSource = new SourceCache<IResultDisplay, ResultValueIdentifier>(r => r.Identifier);

            // Results added here are already in the cache when the pipelines below connect. They
            // still reach the sorted lists and ResultAdded through the initial snapshot.
            if (results != null)
            {
                AddResults(results);
            }

            // These are set after the initial results are added. GroupSortOrder starts from the
            // display info's order.
            IsExpanded = true;
            IsVisible = true;
            GroupSortOrder = displayInfo.SortOrder;

            // Connect replays the current contents as Add changes, so every new subscriber first
            // receives all results already in the group, then later additions.
            ResultAdded = ResultsSource
                .Connect()
                .Where(cs => cs.Adds > 0)
                .SelectMany(
                    cs => cs
                        .Where(change => change.Reason == ChangeReason.Add)
                        .Select(change => change.Current));

            // For a Remove change, Current holds the item that was removed.
            ResultRemoved = ResultsSource
                .Connect()
                .Where(cs => cs.Removes > 0)
                .SelectMany(
                    cs => cs
                        .Where(change => change.Reason == ChangeReason.Remove)
                        .Select(change => change.Current));

            // Each pipeline resorts when an item's SortOrder changes, throttled on the throttler
            // scheduler. A batch above 100 changes triggers a full resort instead of an
            // incremental one. Above 25 changes, the bound list gets a single reset instead of
            // per-item events.
            ResultsSource
                .Connect()
                .AutoRefresh(x => x.SortOrder, propertyChangeThrottle: Rx.ChangeThrottleTime, scheduler: Rx.Schedulers.Throttler)
                .Sort(
                    SortExpressionComparer<IResultDisplay>.Ascending(c => c.SortOrder),
                    resetThreshold: 100)
                .ObserveOnUIScheduler()
                .Bind(out _allSortedResults, 25)
                .ObserveOnUIScheduler()
                .Subscribe()
                .DisposeWith(this);

            // This list holds the visible results, sorted. AreAllResultsEnabled uses its count as
            // the denominator, and IsActuallyVisible uses it to hide a group whose results are all
            // hidden.
            ResultsSource
                .Connect()
                .AutoRefresh(x => x.SortOrder, propertyChangeThrottle: Rx.ChangeThrottleTime, scheduler: Rx.Schedulers.Throttler)
                .Sort(
                    SortExpressionComparer<IResultDisplay>.Ascending(c => c.SortOrder),
                    resetThreshold: 100)
                .AutoRefresh(x => x.IsVisible, propertyChangeThrottle: Rx.ChangeThrottleTime, scheduler: Rx.Schedulers.Throttler)
                .Filter(x => x.IsVisible)
                .ObserveOnUIScheduler()
                .Bind(out var toggleableResults, 25)
                .Subscribe()
                .DisposeWith(this);

            // EnabledResults must be both visible and enabled, so a hidden enabled result is never
            // listed or counted here.
            ResultsSource
                .Connect()
                .AutoRefresh(x => x.IsVisible, propertyChangeThrottle: Rx.ChangeThrottleTime, scheduler: Rx.Schedulers.Throttler)
                .Filter(x => x.IsVisible)
                .AutoRefresh(x => x.IsEnabled, propertyChangeThrottle: Rx.ChangeThrottleTime, scheduler: Rx.Schedulers.Throttler)
                .Filter(x => x.IsEnabled)
                .AutoRefresh(x => x.SortOrder, propertyChangeThrottle: Rx.ChangeThrottleTime, scheduler: Rx.Schedulers.Throttler)
                .Sort(
                    SortExpressionComparer<IResultDisplay>.Ascending(c => c.SortOrder),
                    resetThreshold: 100)
                .ObserveOnUIScheduler()
                .Bind(out _enabledResults, 25)
                .Subscribe()
                .DisposeWith(this);

            // AreAllResultsEnabled is tri-state and counts visible results only. It is false when
            // no visible result is enabled, which includes an empty group. It is true when the
            // visible enabled count reaches the visible count, and null for a mixed state. For
            // example, 3 visible with 3 enabled gives true, 3 visible with 1 enabled gives null,
            // and 3 visible with 0 enabled gives false. StartWith seeds both counts so the
            // property has a value before any change. The selector ignores the emitted count and
            // rereads both collections.
            _areAllResultsEnabled = Observable
                .Merge(
                    toggleableResults.ObserveReadOnlyCount()
                        .StartWith(toggleableResults.Count),
                    _enabledResults.ObserveReadOnlyCount()
                        .StartWith(EnabledResults.Count))
                .Select(
                    _ =>
                    {
                        if (_enabledResults.Count == 0)
                        {
                            return (bool?)false;
                        }

                        if (_enabledResults.Count >= toggleableResults.Count)
                        {
                            return true;
                        }

                        return null;
                    })
                .ToProperty(this, nameof(AreAllResultsEnabled))
                .DisposeWith(this);

            // A mixed (null) or false state enables everything, and only a fully enabled state
            // disables. Results without AllowToggle are left alone, so the group can still be
            // mixed after a toggle.
            ToggleAllResultsCommand = ReactiveCommand.CreateFromTask(
                    async token =>
                    {
                        if ((!AreAllResultsEnabled.HasValue) ||
                            (!AreAllResultsEnabled.Value))
                        {
                            await Task.Run(
                                EnableAllResults,
                                token)
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            await Task.Run(
                                    DisableAllResults,
                                    token)
                                .ConfigureAwait(false);
                        }

                        // Bindings are told to reread the property once the work has run. The
                        // value itself only updates when the throttled pipelines deliver the new
                        // counts.
                        NotifyOfPropertyChange(nameof(AreAllResultsEnabled));
                    })
                .DisposeWith(this);

            // The group shows only when IsVisible is set and at least one result is visible.
            // WhenAnyValue emits the current value on subscribe and the count is seeded, so
            // CombineLatest produces a value at once.
            var isActuallyVisible = Observable
                .CombineLatest(
                    toggleableResults.ObserveReadOnlyCount()
                        .StartWith(toggleableResults.Count),
                    VisibleChange,
                    (toggleableCount, visible) => toggleableCount > 0 &&
                                                  visible);

            _isActuallyVisible = this.GetReadOnlyProperty(x => x.IsActuallyVisible, isActuallyVisible)
                .DisposeWith(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets whether or not the group is visible (actual).
        /// </summary>
        public bool IsActuallyVisible => _isActuallyVisible.Value;

        internal SourceCache<IResultDisplay, ResultValueIdentifier> ResultsSource { get; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TParam, TResult}" /> for toggling all results.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleAllResultsCommand { get; }

        /// <summary>
        /// Gets whether or not all results are enabled.
        /// </summary>
        public bool? AreAllResultsEnabled => _areAllResultsEnabled.Value;

        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        public string GroupName => _displayInfo.Name;

        /// <summary>
        /// Gets the display name of the group.
        /// </summary>
        public string GroupDisplayName => _displayInfo.DisplayName;

        /// <summary>
        /// Gets an ordered collection of all <see cref="IResultDisplay" /> items.
        /// </summary>
        public IReadOnlyList<IResultDisplay> AllResults => _allSortedResults;

        /// <summary>
        /// Gets an ordered collection of <see cref="IResultDisplay">results</see> that are enabled.
        /// </summary>
        public IReadOnlyList<IResultDisplay> EnabledResults => _enabledResults;

        /// <summary>
        /// Gets the sort order.
        /// </summary>
        public SortOrder GroupSortOrder
        {
            get => _sortOrder;
            set => UpdateProperty(ref _sortOrder, value);
        }

        /// <summary>
        /// Gets whether or not the group is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set => UpdateProperty(ref _isExpanded, value);
        }

        /// <summary>
        /// Gets or sets whether or not the group is visible.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        /// <summary>
        /// Gets an <see cref="IObservable{T}" /> that signals when the visibility has changed.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        /// <summary>
        /// Gets or sets the <see cref="ResultDisplayCollection" /> the group's results are attached to.
        /// </summary>
        /// <remarks>
        /// This is an internal operation. Consumers should never need to use this.
        /// </remarks>
        public ResultDisplayCollection Collection
        {
            get => _collection;
            internal set
            {
                _collection = value;

                // Only results present now receive the new collection. Results added later get it
                // from AddResults.
                ResultsSource.Items.ForEach(r => UpdateResultCollection(r, value));
            }
        }

        /// <summary>
        /// Gets an <see cref="IObservable{T}" /> value that signals when a result has been added.
        /// </summary>
        public IObservable<IResultDisplay> ResultAdded { get; }

        /// <summary>
        /// Gets an <see cref="IObservable{T}" /> value that signals when a result has been removed.
        /// </summary>
        public IObservable<IResultDisplay> ResultRemoved { get; }

        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public bool Equals(ResultGroup other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Identity rests only on the generated id. Two groups with identical display info are
            // never equal unless they are the same instance.
            return string.Equals(_id, other._id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disables all results.
        /// </summary>
        public void DisableAllResults()
        {
            // This iterates AllResults, so hidden results are changed too, even though
            // AreAllResultsEnabled only weighs visible ones.
            foreach (var result in AllResults.Where(r => r.IsEnabled && r.AllowToggle))
            {
                result.Disable();
            }
        }

        /// <summary>
        /// Enables all results.
        /// </summary>
        public void EnableAllResults()
        {
            foreach (var result in AllResults.Where(r => !r.IsEnabled && r.AllowToggle))
            {
                result.Enable();
            }
        }

        /// <summary>
        /// Adds a result to the group.
        /// </summary>
        /// <param name="result">The result to add.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the specified result is <see langword="null" />.
        /// </exception>
        public void AddResult(IResultDisplay result)
        {
            AddResults(result);
        }

        /// <summary>
        /// Adds a collection of results to the group.
        /// </summary>
        /// <param name="results">The results to add.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the specified result is <see langword="null" />.
        /// </exception>
        public void AddResults(params IResultDisplay[] results)
        {
            AddResults(results.ToList());
        }

        /// <summary>
        /// Adds a collection of results to the group.
        /// </summary>
        /// <param name="results">The results to add.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the specified result is <see langword="null" />.
        /// </exception>
        public void AddResults(IEnumerable<IResultDisplay> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            // All additions are published as one change set, so subscribers see a single batch.
            ResultsSource.Edit(s =>
            {
                foreach (var result in results)
                {
                    // A result whose Identifier is already present is skipped. The existing item
                    // is kept, not replaced, and its Collection is not touched. A null element
                    // throws when its Identifier is read.
                    s.Lookup(result.Identifier)
                        .ValueOr(() =>
                        {
                            s.AddOrUpdate(result);

                            // Collection may still be null when the group is not attached yet. The
                            // Collection setter later pushes the value to every result already in
                            // the cache.
                            UpdateResultCollection(result, Collection);

                            return result;
                        });
                }
            });
        }

        /// <summary>
        /// Clears all results from the group.
        /// </summary>
        public void ClearResults()
        {
            ResultsSource.Clear();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ResultGroup) obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash is case-insensitive to match the comparison in Equals.
            return _id?.GetCaseInsensitiveHashCode() ?? 0;
        }

        /// <summary>
        /// An equality operator.
        /// </summary>
        /// <param name="left">The left-hand side of the expression.</param>
        /// <param name="right">The right-hand side of the expression.</param>
        /// <returns>
        /// True if the two instances are equal. Otherwise false.
        /// </returns>
        public static bool operator ==(ResultGroup left, ResultGroup right)
        {
            // The static object.Equals returns true for two nulls, false for one null, and
            // otherwise calls the override.
            return Equals(left, right);
        }

        /// <summary>
        /// An inequality operator.
        /// </summary>
        /// <param name="left">The left-hand side of the expression.</param>
        /// <param name="right">The right-hand side of the expression.</param>
        /// <returns>
        /// True if the two instances are not equal. Otherwise false.
        /// </returns>
        public static bool operator !=(ResultGroup left, ResultGroup right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Removes a result from the group.
        /// </summary>
        /// <param name="resultValueIdentifier">The <see cref="ResultValueIdentifier" /> of the <see cref="IResultDisplay" /> to remove.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the specified result is <see langword="null" />.
        /// </exception>
        public void RemoveResult(ResultValueIdentifier resultValueIdentifier)
        {
            if (resultValueIdentifier is null)
            {
                throw new ArgumentNullException(nameof(resultValueIdentifier));
            }

            IResultDisplay removedResult = null;
            ResultsSource.Edit(s =>
            {
                var lookup = s.Lookup(resultValueIdentifier);

                // An unknown identifier leaves the cache unchanged and removedResult null.
                if (lookup == Optional<IResultDisplay>.None)
                {
                    return;
                }

                s.RemoveKey(lookup.Value.Identifier);

                removedResult = lookup.Value;
            });

            // This runs after the edit is committed and detaches the removed result. With a null
            // result it does nothing.
            UpdateResultCollection(removedResult, null);
        }

        /// <summary>
        /// Removes a result from the group.
        /// </summary>
        /// <param name="result">The <see cref="IResultDisplay" /> to remove.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the specified result is <see langword="null" />.
        /// </exception>
        public void RemoveResult(IResultDisplay result)
        {
            RemoveResult(result.Identifier);
        }

        private static void UpdateResultCollection(IResultDisplay display, ResultDisplayCollection collection)
        {
            // Results that do not implement IResultDisplayCollectionized are ignored, and so is a
            // null display.
            if (display is IResultDisplayCollectionized collectionizedResult)
            {
                collectionizedResult.Collection = collection;
            }
        }

        #endregion Methods
    }
}
