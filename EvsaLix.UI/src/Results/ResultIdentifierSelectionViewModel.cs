/*
 * Builds a three-level toggle tree for turning results on and off: the outer view model holds one
 * group toggle per result group, and each group holds one toggle per result. Commands never set
 * toggle state themselves; they call EnableResult or DisableResult on the FilteredResultsListing,
 * and the listing's ResultEnabled and ResultDisabled streams then update the toggles' IsEnabled
 * and the items in the ResultDisplayCollection. Each level sums up its children as a bool?: true
 * when all are enabled, false when none are, and null when they are mixed. A group toggle is
 * created when a result of that group is first enabled. Sorted views are bound on the UI scheduler
 * for display.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.UI.Awaiting;
using EvsaLix.UI.ViewModels;
using DynamicData;
using ReactiveUI;

namespace EvsaLix.UI.Results
{
    public sealed class ResultIdentifierSelectionViewModel : ViewModelBase
    {
        private readonly ReadOnlyProperty<bool?> _areAllResultsEnabled;

        private readonly ReadOnlyObservableCollection<ResultGroupToggleViewModel> _sortedGroupToggles;

        private readonly ReadOnlyProperty<int> _totalResultsCount;

        /// <summary>
        /// Keyed by group display name, so all results whose groups share a name go into one group
        /// toggle.
        /// </summary>
        private readonly SourceCache<ResultGroupToggleViewModel, string> _groupToggles;

        public int TotalResultsCount
            => _totalResultsCount?.Value ?? 0;

        /// <summary>
        /// While the property is not yet created during construction, this reports false rather
        /// than null.
        /// </summary>
        public bool? AreAllResultsEnabled => _areAllResultsEnabled == null ? false : _areAllResultsEnabled.Value;

        public ReactiveCommand<Unit, Unit> ToggleAllResultsCommand { get; }

        public ReadOnlyObservableCollection<ResultGroupToggleViewModel> Groups => _sortedGroupToggles;

        public ResultIdentifierSelectionViewModel(
            IResultDisplayInfoProvider resultDisplayInfoProvider,
            FilteredResultsListing resultsListing,
            ResultDisplayCollection resultDisplayCollection)
        {
            _groupToggles = new SourceCache<ResultGroupToggleViewModel, string>(x => x.DisplayInfo.Name);

            // Groups only reflects cache changes after the UI scheduler runs, so it can briefly
            // lag behind _groupToggles.
            _groupToggles
                .Connect()
                .Sort(OrderedComparer<ResultGroupToggleViewModel>.OrderBy(x => x.DisplayInfo.SortOrder))
                .ObserveOnUIScheduler()
                .Bind(out _sortedGroupToggles)
                .Subscribe()
                .DisposeWith(this);

            // Any group's ResultCount change makes it sum the counts again over every cached
            // group; for example, groups of 3 and 2 results give 5.
            _totalResultsCount = this.GetReadOnlyProperty(
                    x => x.TotalResultsCount,
                    _groupToggles
                        .Connect()
                        .WhenPropertyChanged(x => x.ResultCount)
                        .Select(_ => _groupToggles.Items.Select(i => i.ResultCount).Sum()))
                .DisposeWith(this);

            _areAllResultsEnabled = this.GetReadOnlyProperty(
                    x => x.AreAllResultsEnabled,
                    _groupToggles
                        .Connect()
                        .WhenPropertyChanged(x => x.AreAllResultsEnabled)
                        .Select(_ => Unit.Default)
                        .Select(_ =>
                        {
                            try
                            {
                                // Groups with no results are skipped. Enabled states true,true
                                // give true; true,false give null; false,false give false; any
                                // null gives null. An empty list also gives true, because All is
                                // true for no elements. This reads the UI-bound sorted list, not
                                // the cache.
                                var list = _sortedGroupToggles.Where(x => x.ResultCount > 0).Select(i => i.AreAllResultsEnabled).ToList();
                                if (list.All(v => v == true))
                                {
                                    return true;
                                }
                                if (list.Any(v => v == true) || list.Any(v => !v.HasValue))
                                {
                                    return null as bool?;
                                }
                                return false;
                            }
                            catch
                            {
                                // Any exception thrown while scanning the groups reports false.
                                return false;
                            }
                        }))
                .DisposeWith(this);

            // Each enabled result is placed in its group. The group info is looked up, a group
            // toggle is created if its name is missing, and then a result toggle is added.
            resultsListing.ResultEnabled
                .Subscribe(async result =>
                {
                    var group = await resultDisplayInfoProvider.GetGroupDisplayInfo(result).ConfigureAwait(false);

                    // The lookup and the insert run inside one Edit call, and an existing group
                    // with the same name is kept.
                    _groupToggles.Edit(s => s.Lookup(group.Name).Match(
                        _ => { },
                        () => { s.AddOrUpdate(new ResultGroupToggleViewModel(group, resultsListing)); }));

                    // Looked up again after the edit so the call works on whichever instance the
                    // cache now holds. Match takes an async delegate and the returned task is
                    // awaited.
                    await _groupToggles.Lookup(group.Name)
                      .Match(async vm =>
                      {
                          var displayInfo = await resultDisplayInfoProvider
                              .GetResultDisplayInfo(result, ApertureName.Full)
                              .ConfigureAwait(false);

                          // Results with no display info, or marked hidden, get no toggle, so they
                          // are not counted in the group's ResultCount.
                          if (displayInfo == null || displayInfo.ResultDefinition.IsHidden)
                          {
                              return;
                          }

                          vm.AddResult(displayInfo, resultsListing);
                      })
                      .ConfigureAwait(false);
                })
                .DisposeWith(this);

            // Enables display items of the result only in apertures currently in EnabledApertures.
            // Disabling below covers every aperture of the result.
            resultsListing.ResultEnabled
                .Subscribe(result =>
                {
                    resultDisplayCollection
                        .FindAndUpdateResults(
                            _ => true,
                            r =>
                                r.Identifier.ResultIdentifier == result &&
                                resultsListing.EnabledApertures.Contains(r.Identifier.ApertureName),
                            (r, _) =>
                            {
                                r.Enable();
                            });
                })
                .DisposeWith(this);

            resultsListing.ResultDisabled
                .Subscribe(result =>
                {
                    resultDisplayCollection.FindAndUpdateResults(_ => true, r => r.Identifier.ResultIdentifier == result, (r, _) => r.Disable());
                })
                .DisposeWith(this);

            ToggleAllResultsCommand = ReactiveCommand
              .CreateFromTask(() => ToggleAllResults(resultsListing))
              .DisposeWith(this);
        }

        /// <summary>
        /// Only a state of exactly true disables everything. A mixed (null) or false state enables
        /// all results in every group. Toggle states change later, when the listing raises its
        /// events.
        /// </summary>
        private Task ToggleAllResults(FilteredResultsListing resultsListing)
        {
            return Task.Run(() =>
            {
                if (AreAllResultsEnabled == true)
                {
                    foreach (var groupToggle in Groups)
                    {
                        groupToggle.DisableAllResults(resultsListing);
                    }
                }
                else
                {
                    foreach (var groupToggle in Groups)
                    {
                        groupToggle.EnableAllResults(resultsListing);
                    }
                }
            });
        }

        /// <summary>
        /// Toggle for one result group. It keeps its result toggles keyed by identifier, exposes a
        /// sorted view, and works out its own tri-state and count from them.
        /// </summary>
        public sealed class ResultGroupToggleViewModel : ViewModelBase
        {
            private readonly ReadOnlyProperty<bool?> _areAllResultsEnabled;

            private readonly ReadOnlyProperty<int> _resultCount;

            private readonly SourceCache<ResultIdentifierToggleViewModel, ResultIdentifier> _resultToggles;

            private readonly ReadOnlyObservableCollection<ResultIdentifierToggleViewModel>
                _sortedResultToggles;

            public ResultGroupToggleViewModel(
                ResultGroupDisplayInfo displayInfo,
                FilteredResultsListing resultsListing)
            {
                DisplayInfo = displayInfo;

                // Keyed by result identifier, so adding the same result again replaces its toggle
                // instead of duplicating it.
                _resultToggles = new SourceCache<ResultIdentifierToggleViewModel, ResultIdentifier>(
                    x => x.DisplayInfo.ResultDefinition.Identifier);

                _resultToggles.Connect()
                    .Sort(
                        OrderedComparer<ResultIdentifierToggleViewModel>.OrderBy(x => x.DisplayInfo.SortOrder))
                    .ObserveOnUIScheduler()
                    .Bind(out _sortedResultToggles)
                    .Subscribe()
                    .DisposeWith(this);

                // AutoRefresh re-runs the filter when a toggle's IsEnabled changes. This keeps the
                // enabled subset current without any adds or removes.
                _resultToggles.Connect()
                    .AutoRefresh(a => a.IsEnabled)
                    .Filter(a => a.IsEnabled)
                    .Bind(out var enabledResultToggles)
                    .Subscribe()
                    .DisposeWith(this);

                // Enabled count comes from the cache's filtered view, while the total comes from
                // the UI-bound sorted view. The two counts can briefly disagree until the UI
                // scheduler catches up.
                _areAllResultsEnabled = this.GetReadOnlyProperty(
                        x => x.AreAllResultsEnabled,
                        enabledResultToggles
                            .ObserveReadOnlyCount()
                            .Synchronize()
                            .CombineLatest(
                                _sortedResultToggles
                                    .ObserveReadOnlyCount()
                                    .Synchronize(),
                                (enabled, total) =>
                                {
                                    // Examples: 0 of 0 gives false, 3 of 3 gives true, 0 of 3
                                    // gives false, and 1 of 3 gives null.
                                    if (total == 0)
                                    {
                                        return false;
                                    }
                                    if (enabled == total)
                                    {
                                        return true;
                                    }
                                    if (enabled == 0)
                                    {
                                        return false;
                                    }
                                    return null as bool?;
                                }))
                    .DisposeWith(this);

                _resultCount = this.GetReadOnlyProperty(
                        x => x.ResultCount,
                        _sortedResultToggles
                            .ObserveReadOnlyCount())
                    .DisposeWith(this);

                // Only identifiers that have a toggle in this group match. Events for results of
                // other groups do nothing here.
                resultsListing.ResultEnabled
                    .Subscribe(
                        result =>
                        {
                            _resultToggles.Lookup(result)
                                .Match(
                                    toggle => { toggle.IsEnabled = true; });
                        })
                    .DisposeWith(this);

                resultsListing.ResultDisabled
                    .Subscribe(
                        result =>
                        {
                            _resultToggles.Lookup(result)
                                .Match(
                                    toggle => { toggle.IsEnabled = false; });
                        })
                    .DisposeWith(this);

                ToggleAllResultsCommand = ReactiveCommand
                    .CreateFromTask(() => ToggleAllResults(resultsListing))
                    .DisposeWith(this);
            }

            public ResultGroupDisplayInfo DisplayInfo { get; }

            public ReactiveCommand<Unit, Unit> ToggleAllResultsCommand { get; }

            public ReadOnlyObservableCollection<ResultIdentifierToggleViewModel> Results => _sortedResultToggles;

            public bool? AreAllResultsEnabled => _areAllResultsEnabled == null ? false : _areAllResultsEnabled.Value;

            public int ResultCount => _resultCount?.Value ?? 0;

            /// <summary>
            /// Builds a toggle for the result and adds it, replacing any toggle with the same
            /// identifier.
            /// </summary>
            public void AddResult(
                ResultDisplayInfo resultDisplayInfo,
                FilteredResultsListing listing)
            {
                var toggle = new ResultIdentifierToggleViewModel(resultDisplayInfo, listing);
                _resultToggles.AddOrUpdate(toggle);
                // Set from the listing's current enabled set after the insert. A result that was
                // enabled before its toggle existed therefore starts out enabled.
                toggle.IsEnabled = listing.EnabledResults.Contains(resultDisplayInfo.ResultDefinition.Identifier);
            }

            /// <summary>
            /// Asks the listing to disable each result in this group. The toggles change only
            /// through the listing's ResultDisabled stream.
            /// </summary>
            public void DisableAllResults(FilteredResultsListing resultsListing)
            {
                _resultToggles
                    .Items
                    .Select(t => t.DisplayInfo.ResultDefinition.Identifier)
                    .ForEach(resultsListing.DisableResult);
            }

            /// <summary>
            /// Same as DisableAllResults, but enabling. Toggles update through ResultEnabled.
            /// </summary>
            public void EnableAllResults(FilteredResultsListing resultsListing)
            {
                _resultToggles
                    .Items
                    .Select(t => t.DisplayInfo.ResultDefinition.Identifier)
                    .ForEach(resultsListing.EnableResult);
            }

            /// <summary>
            /// Removing an identifier that is not present changes nothing.
            /// </summary>
            public void RemoveResult(ResultIdentifier resultIdentifier)
            {
                _resultToggles.RemoveKey(resultIdentifier);
            }

            /// <summary>
            /// Follows the same rule as the outer toggle: only a state of exactly true disables.
            /// The change notification is raised after the listing calls return.
            /// </summary>
            internal Task ToggleAllResults(FilteredResultsListing resultsListing)
            {
                return Task.Run(() =>
                {
                    if (AreAllResultsEnabled == true)
                    {
                        DisableAllResults(resultsListing);
                    }
                    else
                    {
                        EnableAllResults(resultsListing);
                    }

                    this.NotifyOfPropertyChange(nameof(AreAllResultsEnabled));
                });
            }
        }

        /// <summary>
        /// Toggle for a single result. Its command flips the result in the listing based on the
        /// last known IsEnabled.
        /// </summary>
        public sealed class ResultIdentifierToggleViewModel : ViewModelBase
        {
            private bool _isEnabled;

            public ResultIdentifierToggleViewModel(
                ResultDisplayInfo resultDisplayInfo,
                FilteredResultsListing resultsListing)
            {
                DisplayInfo = resultDisplayInfo ?? throw new ArgumentNullException(nameof(resultDisplayInfo));

                ToggleCommand = ReactiveCommand
                    .CreateFromTask(() => ToggleResult(resultsListing));
            }

            public ResultDisplayInfo DisplayInfo { get; }

            public ReactiveCommand<Unit, Unit> ToggleCommand { get; }

            public bool IsEnabled
            {
                get => _isEnabled;
                // Written by the group view model, from AddResult and its listing event handlers.
                // ToggleCommand never assigns it.
                internal set => this.UpdateProperty(ref _isEnabled, value);
            }

            /// <summary>
            /// Runs on a pool thread. IsEnabled is read once to pick between enabling and disabling
            /// the result's identifier.
            /// </summary>
            private Task ToggleResult(FilteredResultsListing resultsListing)
            {
                return Task.Run(() =>
                {
                    if (IsEnabled)
                    {
                        resultsListing.DisableResult(DisplayInfo.ResultDefinition.Identifier);
                    }
                    else
                    {
                        resultsListing.EnableResult(DisplayInfo.ResultDefinition.Identifier);
                    }

                    // Raised even though IsEnabled has not been assigned here. Its real change
                    // arrives later through the group's handlers.
                    this.NotifyOfPropertyChange(nameof(IsEnabled));
                });
            }
        }
    }
}
