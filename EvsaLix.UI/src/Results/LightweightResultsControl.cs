/*
 * Shows the results of a set of result groups as a grouped, sorted list with three built-in cells
 * (name, value, unit) and any number of extra columns, and lets rows be toggled, dragged and
 * copied. Each enabled result of each group is wrapped and put into a cache keyed by its
 * identifier. A DynamicData pipeline sorts that cache by group order and then item order, moves
 * the changes to the dispatcher and binds them into the collection exposed as ItemsSource. Extra
 * columns come from either AdditionalColumns or the items of AdditionalColumnsSource; each becomes
 * a ResultColumn mirrored by a GridViewColumn2 whose template, order and visibility follow it, and
 * the visible ones are sorted into Columns. Wiring is kept in disposables keyed per group and per
 * column, so removing one undoes only its own subscriptions. Grouping, the minimum-width drag rule
 * and copying need OnApplyTemplate to have found the ListView part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI.Controls;
using EvsaLix.UI.ViewModels;
using DynamicData;
using DynamicData.Binding;
using GongSolutions.Wpf.DragDrop;
using ReactiveUI;
using Application = System.Windows.Application;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// OnApplyTemplate looks this part up by name; if the template has no ListView by that name,
    /// rows are not grouped, the minimum-width rule is not enforced while dragging, and Copy does
    /// nothing.
    /// </summary>
    [TemplatePart(Name = "PART_ListView", Type = typeof(ListView))]
    public sealed class LightweightResultsControl : Control, IDragSource, IDisposable
    {
        /// <summary>
        /// Read-only from outside: only the constructor sets Columns, once, to the sorted
        /// collection of visible extra grid columns.
        /// </summary>
        internal static readonly DependencyPropertyKey ColumnsPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Columns),
                                                typeof(IEnumerable<GridViewColumn>),
                                                typeof(LightweightResultsControl),
                                                new PropertyMetadata(default(IEnumerable<GridViewColumn>)));

        /// <summary>
        /// Read-only from outside: the constructor sets ItemsSource, once, to the sorted collection
        /// bound from the results cache, and that collection object never changes afterwards.
        /// </summary>
        internal static readonly DependencyPropertyKey ItemsSourcePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ItemsSource),
                                                typeof(IEnumerable<ResultDisplayWrapper>),
                                                typeof(LightweightResultsControl),
                                                new PropertyMetadata(default(IEnumerable<ResultDisplayWrapper>)));

        /// <summary>
        /// Holds the wrapped name-cell template that SyncNameTemplate builds. It is read-only, so
        /// callers set ResultNameTemplate or ResultNameTemplateSelector instead.
        /// </summary>
        internal static readonly DependencyPropertyKey ResultNameCellTemplatePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ResultNameCellTemplate),
                                                typeof(DataTemplate),
                                                typeof(LightweightResultsControl),
                                                new PropertyMetadata(default(DataTemplate)));

        /// <summary>
        /// Public handle of the read-only key, used by the control template to bind the name cells.
        /// </summary>
        public static readonly DependencyProperty ResultNameCellTemplateProperty =
            ResultNameCellTemplatePropertyKey.DependencyProperty;

        /// <summary>
        /// The wrapped unit-cell template that SyncUnitTemplate builds. It is registered under the
        /// name ResultUnitCellTemplate, which is the name bindings must use.
        /// </summary>
        internal static readonly DependencyPropertyKey ResultUnitsCellTemplatePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ResultUnitCellTemplate),
                                                typeof(DataTemplate),
                                                typeof(LightweightResultsControl),
                                                new PropertyMetadata(default(DataTemplate)));

        public static readonly DependencyProperty ResultUnitCellTemplateProperty =
            ResultUnitsCellTemplatePropertyKey.DependencyProperty;

        /// <summary>
        /// The wrapped value-cell template that SyncValueTemplate builds from ResultValueTemplate
        /// or ResultValueTemplateSelector.
        /// </summary>
        internal static readonly DependencyPropertyKey ResultValueCellTemplatePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ResultValueCellTemplate),
                                                typeof(DataTemplate),
                                                typeof(LightweightResultsControl),
                                                new PropertyMetadata(default(DataTemplate)));

        public static readonly DependencyProperty ResultValueCellTemplateProperty =
            ResultValueCellTemplatePropertyKey.DependencyProperty;

        public static readonly DependencyProperty ColumnsProperty = ColumnsPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ItemsSourceProperty = ItemsSourcePropertyKey.DependencyProperty;

        /// <summary>
        /// Each new value goes to UpdateGroups, which drops every row and subscription from the
        /// previous value before loading the new groups; setting null leaves the list empty.
        /// </summary>
        public static readonly DependencyProperty ResultGroupsProperty =
            DependencyProperty.Register(nameof(ResultGroups),
                                        typeof(IEnumerable<ResultGroup>),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, args) =>
                                                                 ((LightweightResultsControl) o).UpdateGroups(
                                                                                                                  args.NewValue as
                                                                                                                      IEnumerable<ResultGroup>)));

        /// <summary>
        /// The template and the selector both call SyncNameTemplate, which uses the selector
        /// whenever one is set, so a template set alongside a selector has no visible effect.
        /// </summary>
        public static readonly DependencyProperty ResultNameTemplateProperty =
            DependencyProperty.Register(nameof(ResultNameTemplate),
                                        typeof(DataTemplate),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, _) =>
                                                                 ((LightweightResultsControl) o).SyncNameTemplate()));

        public static readonly DependencyProperty ResultNameTemplateSelectorProperty =
            DependencyProperty.Register(nameof(ResultNameTemplateSelector),
                                        typeof(DataTemplateSelector),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, _) =>
                                                                 ((LightweightResultsControl) o).SyncNameTemplate()));

        /// <summary>
        /// As with the name cell, a non-null selector here wins over ResultValueTemplate when the
        /// value cell template is rebuilt.
        /// </summary>
        public static readonly DependencyProperty ResultValueTemplateSelectorProperty =
            DependencyProperty.Register(nameof(ResultValueTemplateSelector),
                                        typeof(DataTemplateSelector),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, _) =>
                                                                 ((LightweightResultsControl) o).SyncValueTemplate()));

        public static readonly DependencyProperty ResultValueTemplateProperty =
            DependencyProperty.Register(nameof(ResultValueTemplate),
                                        typeof(DataTemplate),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, _) =>
                                                                 ((LightweightResultsControl) o).SyncValueTemplate()));

        /// <summary>
        /// A non-null selector here wins over ResultUnitTemplate when SyncUnitTemplate rebuilds the
        /// unit cell template.
        /// </summary>
        public static readonly DependencyProperty ResultUnitTemplateSelectorProperty =
            DependencyProperty.Register(nameof(ResultUnitTemplateSelector),
                                        typeof(DataTemplateSelector),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, _) =>
                                                                 ((LightweightResultsControl) o).SyncUnitTemplate()));

        public static readonly DependencyProperty ResultUnitTemplateProperty =
            DependencyProperty.Register(nameof(ResultUnitTemplate),
                                        typeof(DataTemplate),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null,
                                                             (o, _) =>
                                                                 ((LightweightResultsControl) o).SyncUnitTemplate()));

        /// <summary>
        /// Every ResultColumn built from an AdditionalColumnsSource item has its Style bound to
        /// this property, so changing it restyles all of those columns at once.
        /// </summary>
        public static readonly DependencyProperty AdditionalColumnStyleProperty =
            DependencyProperty.Register(nameof(AdditionalColumnStyle),
                                        typeof(Style),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(null));

        /// <summary>
        /// The default NaN is what WPF width properties treat as automatic sizing. The property
        /// binds two-way by default and pushes to its source on every change, so a bound source
        /// follows each width change rather than waiting for focus to leave.
        /// </summary>
        public static readonly DependencyProperty ResultNameColumnWidthProperty =
            DependencyProperty.Register(nameof(ResultNameColumnWidth),
                                        typeof(double),
                                        typeof(LightweightResultsControl),
                                        new FrameworkPropertyMetadata(double.NaN,
                                                                      FrameworkPropertyMetadataOptions
                                                                         .BindsTwoWayByDefault,
                                                                      null,
                                                                      null,
                                                                      false,
                                                                      UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Same behaviour as the name column width: NaN by default, two-way by default, and the
        /// source is updated on every change.
        /// </summary>
        public static readonly DependencyProperty ResultValueColumnWidthProperty =
            DependencyProperty.Register(nameof(ResultValueColumnWidth),
                                        typeof(double),
                                        typeof(LightweightResultsControl),
                                        new FrameworkPropertyMetadata(double.NaN,
                                                                      FrameworkPropertyMetadataOptions
                                                                         .BindsTwoWayByDefault,
                                                                      null,
                                                                      null,
                                                                      false,
                                                                      UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Same behaviour as the other built-in widths: NaN by default, two-way by default, and the
        /// source is updated on every change.
        /// </summary>
        public static readonly DependencyProperty ResultUnitColumnWidthProperty =
            DependencyProperty.Register(nameof(ResultUnitColumnWidth),
                                        typeof(double),
                                        typeof(LightweightResultsControl),
                                        new FrameworkPropertyMetadata(double.NaN,
                                                                      FrameworkPropertyMetadataOptions
                                                                         .BindsTwoWayByDefault,
                                                                      null,
                                                                      null,
                                                                      false,
                                                                      UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Bound as MinWidth of every extra column in AttachColumnBindings, and enforced while
        /// dragging by WhenListViewHasDragDelta; the default is 80 device-independent units.
        /// </summary>
        public static readonly DependencyProperty MinColumnWidthProperty =
            DependencyProperty.Register(nameof(MinColumnWidth),
                                        typeof(double),
                                        typeof(LightweightResultsControl),
                                        new PropertyMetadata(80.0));

        /// <summary>
        /// Each item of the assigned sequence becomes one extra column through
        /// OnAdditionalColumnsSourceChanged, and the column list follows the sequence when it
        /// raises collection-change notifications.
        /// </summary>
        public static readonly DependencyProperty AdditionalColumnsSourceProperty =
            DependencyProperty.Register(nameof(AdditionalColumnsSource),
                                        typeof(IEnumerable),
                                        typeof(LightweightResultsControl),
                                        new FrameworkPropertyMetadata(null, OnAdditionalColumnsSourceChanged));

        /// <summary>
        /// The visible extra grid columns in ascending SortOrder, updated on the dispatcher; it
        /// backs Columns and the GridView column source.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GridViewColumn2> _additionalGridViewColumns;
        /// <summary>
        /// Keyed by the grid column's Id, so adding the same column again replaces the entry
        /// instead of duplicating it. The tuple keeps the ResultColumn so Copy can read its Field;
        /// hidden columns are removed from this cache.
        /// </summary>
        private readonly SourceCache<(ResultColumn column, GridViewColumn2 actualGridViewColumn), long> _additionalGridViewColumnsSource;

        /// <summary>
        /// Groups the subscriptions and cleanup actions AddColumn creates for each ResultColumn, so
        /// RemoveColumn can release exactly one column's wiring.
        /// </summary>
        private readonly KeyedCompositeDisposable<ResultColumn> _columnDisposables;

        /// <summary>
        /// Sorted, dispatcher-bound view of _resultsSource that the ListView displays through
        /// ItemsSource.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ResultDisplayWrapper> _results;
        /// <summary>
        /// Keyed by result identifier, so AddOrUpdate with a wrapper for an identifier already
        /// present replaces the old wrapper instead of adding a second row.
        /// </summary>
        private readonly SourceCache<ResultDisplayWrapper, ResultValueIdentifier> _resultsSource;

        /// <summary>
        /// Local column collection that the AdditionalColumns getter creates only when no source is
        /// bound.
        /// </summary>
        private ResultColumnCollection? _additionalColumns;

        /// <summary>
        /// Releases the AddColumn/RemoveColumn hookup on _additionalColumns; it is replaced
        /// whenever a source is bound or unbound.
        /// </summary>
        private IDisposable? _additionalColumnsDisposable;

        /// <summary>
        /// Columns built from AdditionalColumnsSource; while it is set, the AdditionalColumns
        /// getter returns it instead of the local collection.
        /// </summary>
        private ResultColumnCollection? _boundAdditionalColumns;

        /// <summary>
        /// Releases the collection-change handler on the bound source together with the
        /// AddColumn/RemoveColumn hookup on _boundAdditionalColumns.
        /// </summary>
        private IDisposable? _boundAdditionalColumnsDisposable;

        /// <summary>
        /// Per-group wiring: the subscription to the group's enabled results plus a cleanup that
        /// removes that group's rows.
        /// </summary>
        private KeyedCompositeDisposable<ResultGroup>? _groupDisposables;
        /// <summary>
        /// Subscription to the group list itself; it is only created when ResultGroups is an
        /// IReadOnlyList.
        /// </summary>
        private CompositeDisposable? _groupSubscription;

        /// <summary>
        /// Set in OnApplyTemplate; it stays null until a template containing PART_ListView is
        /// applied.
        /// </summary>
        private ListView? _listView;

        /// <summary>
        /// Points the default style key at this type, so the theme style for the control, which
        /// carries its template, is applied.
        /// </summary>
        static LightweightResultsControl() =>
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LightweightResultsControl),
                                                     new FrameworkPropertyMetadata(
                                                                                   typeof(LightweightResultsControl)));

        public LightweightResultsControl()
        {
            // Rows are identified by their ResultValueIdentifier, which is also what
            // ToggleResultCommand and RemoveLiveResult look up.
            _resultsSource = new SourceCache<ResultDisplayWrapper, ResultValueIdentifier>
                (dw => dw.Identifier);

            // Both pipelines hop onto this scheduler before Bind, so the collections WPF reads
            // only ever change on the control's dispatcher thread, wherever the cache edits
            // happen.
            var dispatcherScheduler = new DispatcherScheduler(Dispatcher);

            // AutoRefresh re-sorts a row when its wrapper reports a change to GroupSortOrder or
            // SortOrder. For example, rows with (GroupSortOrder, SortOrder) of (1,2), (0,5) and
            // (1,0) come out as (0,5), (1,0), (1,2).
            _resultsSource.Connect()
                          .AutoRefresh(x => x.GroupSortOrder)
                          .AutoRefresh(x => x.SortOrder)
                          .Sort(SortExpressionComparer<ResultDisplayWrapper>.Ascending(x => x.GroupSortOrder)
                                                                            .ThenByAscending(x => x.SortOrder))
                          .ObserveOn(dispatcherScheduler)
                          .Bind(out _results)
                          .Subscribe();

            // Bind has filled _results at this point, so ItemsSource gets the live collection and
            // keeps it for the control's lifetime.
            ItemsSource = _results;

            // Keyed by the GridViewColumn2 Id rather than by the ResultColumn, because the grid
            // column is the object the view works with.
            _additionalGridViewColumnsSource =
                new SourceCache<(ResultColumn column, GridViewColumn2 actualGridViewColumn), long>(c => c.actualGridViewColumn
                     .Id);

            // Transform passes only the grid columns on to the view; AutoRefresh re-sorts when a
            // column's SortOrder changes, which AddColumn keeps in step with its ResultColumn.
            _additionalGridViewColumnsSource.Connect()
                                            .Transform(t => t.actualGridViewColumn)
                                            .AutoRefresh(x => x.SortOrder)
                                            .Sort(SortExpressionComparer<GridViewColumn2>.Ascending(x => x.SortOrder))
                                            .ObserveOn(dispatcherScheduler)
                                            .Bind(out _additionalGridViewColumns)
                                            .Subscribe();

            Columns = _additionalGridViewColumns;

            // Created before anything can call AddColumn, because every column's wiring is stored
            // here.
            _columnDisposables = new KeyedCompositeDisposable<ResultColumn>();

            // The parameter may be an IResultDisplay, whose Identifier is used, or a bare
            // ResultValueIdentifier; any other parameter makes the command return without doing
            // anything.
            ToggleResultCommand = ReactiveCommand.CreateFromTask<object>(async rd =>
            {
                var newgParameter = rd as IResultDisplay;
                var identifier = newgParameter?.Identifier ?? rd as ResultValueIdentifier;

                if (identifier is null)
                {
                    return;
                }

                // Only rows currently in the cache can be toggled; an identifier with no row here
                // is ignored.
                var result = _resultsSource.Lookup(identifier);

                if (!result.HasValue)
                {
                    return;
                }

                // Enable and Disable run on the thread pool so the UI thread is not blocked, and
                // ConfigureAwait(false) means the command does not come back to the dispatcher
                // when they finish.
                if (result.Value.IsEnabled)
                    await Task.Run(() => result.Value.Disable()).ConfigureAwait(false);
                else
                    await Task.Run(() => result.Value.Enable()).ConfigureAwait(false);
            });

            // Runs the same path the ResultGroups change callback uses, with whatever value
            // ResultGroups has during construction.
            UpdateGroups(ResultGroups);

            // Routes the standard Copy command (Ctrl+C) raised within the control to
            // WhenCopyIsRequested.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, WhenCopyIsRequested));
        }

        public double ResultNameColumnWidth
        {
            get => (double) GetValue(ResultNameColumnWidthProperty);
            set => SetValue(ResultNameColumnWidthProperty, value);
        }

        public double ResultValueColumnWidth
        {
            get => (double) GetValue(ResultValueColumnWidthProperty);
            set => SetValue(ResultValueColumnWidthProperty, value);
        }

        public double ResultUnitColumnWidth
        {
            get => (double) GetValue(ResultUnitColumnWidthProperty);
            set => SetValue(ResultUnitColumnWidthProperty, value);
        }

        public double MinColumnWidth
        {
            get => (double) GetValue(MinColumnWidthProperty);
            set => SetValue(MinColumnWidthProperty, value);
        }

        /// <summary>
        /// The three cell template properties have private setters and are filled only by the
        /// Sync*Template methods.
        /// </summary>
        public DataTemplate? ResultUnitCellTemplate
        {
            get => (DataTemplate) GetValue(ResultUnitCellTemplateProperty);
            private set => SetValue(ResultUnitsCellTemplatePropertyKey, value);
        }

        public DataTemplate? ResultNameCellTemplate
        {
            get => (DataTemplate) GetValue(ResultNameCellTemplateProperty);
            private set => SetValue(ResultNameCellTemplatePropertyKey, value);
        }

        public DataTemplate? ResultValueCellTemplate
        {
            get => (DataTemplate) GetValue(ResultValueCellTemplateProperty);
            private set => SetValue(ResultValueCellTemplatePropertyKey, value);
        }

        public Style? AdditionalColumnStyle
        {
            get => (Style) GetValue(AdditionalColumnStyleProperty);
            set => SetValue(AdditionalColumnStyleProperty, value);
        }

        public IEnumerable<ResultDisplayWrapper> ItemsSource
        {
            get => (IEnumerable<ResultDisplayWrapper>) GetValue(ItemsSourceProperty);
            private set => SetValue(ItemsSourcePropertyKey, value);
        }

        public DataTemplateSelector? ResultValueTemplateSelector
        {
            get => (DataTemplateSelector) GetValue(ResultValueTemplateSelectorProperty);
            set => SetValue(ResultValueTemplateSelectorProperty, value);
        }

        public DataTemplate? ResultValueTemplate
        {
            get => (DataTemplate) GetValue(ResultValueTemplateProperty);
            set => SetValue(ResultValueTemplateProperty, value);
        }

        public DataTemplateSelector? ResultUnitTemplateSelector
        {
            get => (DataTemplateSelector) GetValue(ResultUnitTemplateSelectorProperty);
            set => SetValue(ResultUnitTemplateSelectorProperty, value);
        }

        public DataTemplate? ResultUnitTemplate
        {
            get => (DataTemplate) GetValue(ResultUnitTemplateProperty);
            set => SetValue(ResultUnitTemplateProperty, value);
        }

        public DataTemplate? ResultNameTemplate
        {
            get => (DataTemplate) GetValue(ResultNameTemplateProperty);
            set => SetValue(ResultNameTemplateProperty, value);
        }

        public DataTemplateSelector? ResultNameTemplateSelector
        {
            get => (DataTemplateSelector) GetValue(ResultNameTemplateSelectorProperty);
            set => SetValue(ResultNameTemplateSelectorProperty, value);
        }

        /// <summary>
        /// Created once in the constructor and never replaced, so bindings to it stay valid.
        /// </summary>
        public ReactiveCommand<object, Unit> ToggleResultCommand { get; }

        public IEnumerable<ResultGroup>? ResultGroups
        {
            get => (IEnumerable<ResultGroup>) GetValue(ResultGroupsProperty);
            set => SetValue(ResultGroupsProperty, value);
        }

        /// <summary>
        /// If a source is bound, the getter returns the columns built from it. Otherwise, on first
        /// access, it creates the local collection and hooks AddColumn/RemoveColumn to it, then
        /// keeps returning that collection.
        /// </summary>
        public ResultColumnCollection AdditionalColumns
        {
            get
            {
                if (_additionalColumns is null && _boundAdditionalColumns is null)
                {
                    var disposables = new CompositeDisposable();

                    _additionalColumns = new ResultColumnCollection();

                    // The hookup handle goes into a CompositeDisposable so Dispose, or binding a
                    // source, can detach AddColumn/RemoveColumn from this collection.
                    _additionalColumns?.ForEveryItem(AddColumn, RemoveColumn)
                                      .DisposeWith(disposables);

                    _additionalColumnsDisposable = disposables;
                    return _additionalColumns;
                }

                return _boundAdditionalColumns ?? _additionalColumns!;
            }
        }

        /// <summary>
        /// The getter returns the column collection built from the items, not the sequence that was
        /// assigned, and reading it may create the local collection.
        /// </summary>
        public IEnumerable? AdditionalColumnsSource
        {
            get => AdditionalColumns;
            set
            {
                if (value is null)
                {
                    // Assigning null clears the local value instead of storing null, and the
                    // change callback then goes back to the local collection.
                    ClearValue(AdditionalColumnsSourceProperty);
                }
                else
                {
                    SetValue(AdditionalColumnsSourceProperty, value);
                }
            }
        }

        public IEnumerable<GridViewColumn> Columns
        {
            get => (IEnumerable<GridViewColumn>) GetValue(ColumnsProperty);
            private set => SetValue(ColumnsPropertyKey, value);
        }

        /// <summary>
        /// Each field is set to null after it is disposed, so a second Dispose call skips it;
        /// _columnDisposables is readonly and so stays assigned.
        /// </summary>
        public void Dispose()
        {
            _groupSubscription?.Dispose();
            _groupSubscription = null;
            _groupDisposables?.DisposeAll();
            _groupDisposables = null;
            _additionalColumnsDisposable?.Dispose();
            _additionalColumnsDisposable = null;
            _boundAdditionalColumnsDisposable?.Dispose();
            _boundAdditionalColumnsDisposable = null;
            _columnDisposables?.Dispose();
        }

        /// <summary>
        /// Only rows that implement IResultDisplay can start a drag, and the row object itself
        /// becomes the drag payload.
        /// </summary>
        bool IDragSource.CanStartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItem is IResultDisplay)
            {
                dragInfo.Data = dragInfo.SourceItem;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The control keeps no drag state, so these drag-drop callbacks have nothing to do.
        /// </summary>
        void IDragSource.DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) { }

        void IDragSource.DragCancelled() { }

        void IDragSource.Dropped(IDropInfo dropInfo) { }

        /// <summary>
        /// Allows the drop target to choose copy, link or scroll; moving is not offered, so a row
        /// is never removed from the list by dragging it.
        /// </summary>
        void IDragSource.StartDrag(IDragInfo dragInfo) =>
            dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Scroll;

        /// <summary>
        /// Returning false leaves any drag-drop exception unhandled by this control.
        /// </summary>
        bool IDragSource.TryCatchOccurredException(Exception exception) => false;

        /// <summary>
        /// Raised after WhenCopyIsRequested has placed the text on the clipboard; it is not raised
        /// when nothing is selected.
        /// </summary>
        public event EventHandler? CopiedToClipboard;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The result may be null, or something other than a ListView; in either case
            // everything that needs the list is skipped.
            _listView = Template.FindName("PART_ListView", this) as ListView;

            if (_listView is not null)
            {
                // The default view belongs to the ListView's ItemsSource, which the template is
                // expected to bind to ItemsSource. Grouping on GroupName makes rows from the same
                // group share one group header.
                var collectionView = (CollectionView) CollectionViewSource.GetDefaultView(_listView.ItemsSource)!;

                collectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ResultDisplayWrapper.GroupName)));

                // The final true makes the handler run even when the header thumb has already
                // marked DragDelta handled; without it, the minimum-width rule would never run
                // during a resize.
                _listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(WhenListViewHasDragDelta),
                                     true);

                if (_listView.View is GridView gridView)
                {
                    // The value 3 matches the three built-in cells (name, value, unit); the sorted
                    // extra columns are handed to GridViewAssist as its column source.
                    GridViewAssist.SetFixedColumnCount(gridView, 3);
                    GridViewAssist.SetColumnsSource(gridView, _additionalGridViewColumns);
                }
            }

            // Builds the cell templates that no property change has built yet. With neither a
            // template nor a selector set, WrapTemplate gets null, and the cell's ContentPresenter
            // then falls back to its default content display.
            if (ResultNameCellTemplate is null)
            {
                SyncNameTemplate();
            }

            if (ResultValueCellTemplate is null)
            {
                SyncValueTemplate();
            }

            if (ResultUnitCellTemplate is null)
            {
                SyncUnitTemplate();
            }
        }

        /// <summary>
        /// Escape clears the selection and is marked handled, so it goes no further as a key event.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _listView?.SelectedItems.Clear();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A double click on a column header's resize gripper resets that extra column to automatic
        /// width. The hit test walks the visuals under the pointer and stops at the first one whose
        /// templated parent is a Thumb.
        /// </summary>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            Thumb? actualThumb = null;

            VisualTreeHelper.HitTest(this,
                                     null,
                                     result =>
                                     {
                                         actualThumb = ((result.VisualHit as FrameworkElement)?
                                                       .TemplatedParent) as Thumb;

                                         return actualThumb is not null
                                                    ? HitTestResultBehavior.Stop
                                                    : HitTestResultBehavior.Continue;
                                     }, new PointHitTestParameters(e.GetPosition(this)));

            // The gripper's templated parent is the column header. Only GridViewColumn2 columns
            // get BoundWidth set to NaN, through SetCurrentValue so its binding stays in place,
            // but a double click on any header gripper is marked handled.
            if ((((actualThumb as FrameworkElement)?
                 .TemplatedParent as GridViewColumnHeader)!) is { } columnHeader)
            {
                (columnHeader.Column as GridViewColumn2)?.SetCurrentValue(GridViewColumn2.BoundWidthProperty,
                                                                          double.NaN);
                e.Handled = true;
            }

            base.OnPreviewMouseDoubleClick(e);
        }

        /// <summary>
        /// Creates one grid column per ResultColumn and registers all of its wiring under that
        /// ResultColumn, so RemoveColumn can undo it in one call.
        /// </summary>
        private void AddColumn(ResultColumn column)
        {
            var actualColumn = new GridViewColumn2();

            AttachColumnBindings(actualColumn, column);

            // Rebuilds the cell template whenever the column's CellTemplate, CellTemplateSelector
            // or Field changes. A selector wins over a template, and a template wins over Field;
            // for example, a column with only Field "[Key].Value" gets a cell bound to that path.
            _columnDisposables.AddDisposable(column,
                                             column
                                                .WhenAny(x => x.CellTemplate, x => x.CellTemplateSelector,
                                                         x => x.Field,
                                                         (template, templateSelector, field) =>
                                                         {
                                                             if (templateSelector?.Value is not null)
                                                             {
                                                                 return WrapTemplateSelector(templateSelector
                                                                                                .Value);
                                                             }

                                                             if (template?.Value is not null)
                                                             {
                                                                 return WrapTemplate(template.Value);
                                                             }

                                                             return WrapField(field.Value);
                                                         })
                                                .Subscribe(t => actualColumn.CellTemplate = t));

            // StartWith applies the current SortOrder immediately, the inequality check skips
            // redundant writes, and SetCurrentValue keeps any binding on the grid column; the
            // column cache's AutoRefresh then re-sorts it.
            _columnDisposables.AddDisposable(column,
                                             column.WhenAny(x => x.SortOrder, v => v.Value)
                                                   .StartWith(column.SortOrder)
                                                   .ObserveOnUIScheduler()
                                                   .Subscribe(v =>
                                                    {
                                                        if (actualColumn.SortOrder != v)
                                                        {
                                                            actualColumn.SetCurrentValue(GridViewColumn2
                                                                                            .SortOrderProperty,
                                                                                         v);
                                                        }
                                                    }));

            // Hiding a column removes it from the column cache while its subscriptions stay alive,
            // so showing it again re-adds the same grid column with the same Id.
            _columnDisposables.AddDisposable(column,
                                             column.WhenAny(x => x.Visible, v => v.Value)
                                                   .StartWith(column.Visible)
                                                   .ObserveOnUIScheduler()
                                                   .Subscribe(visible =>
                                                    {
                                                        if (!visible)
                                                        {
                                                            _additionalGridViewColumnsSource
                                                               .RemoveKey(actualColumn.Id);
                                                        }
                                                        else
                                                        {
                                                            _additionalGridViewColumnsSource
                                                               .AddOrUpdate((column, actualColumn));
                                                        }
                                                    }));

            // When the ResultColumn is removed, its grid column also leaves the cache, even if it
            // is still visible.
            _columnDisposables.AddDisposable(column,
                                             Disposable.Create(() =>
                                             {
                                                 _additionalGridViewColumnsSource.RemoveKey(actualColumn
                                                                                               .Id);
                                             }));

            // Releases the bindings made in AttachColumnBindings, to the ResultColumn and to this
            // control's MinColumnWidth.
            _columnDisposables.AddDisposable(column,
                                             Disposable.Create(() =>
                                                                 BindingOperations.ClearAllBindings(actualColumn)));

            _columnDisposables.AddDisposable(column,
                                             Disposable.Create(() =>
                                                 actualColumn.DisplayMemberBinding = null));
        }

        /// <summary>
        /// Replaces any existing row that has the same identifier.
        /// </summary>
        private void AddLiveResult(ResultDisplayWrapper wrapper) => _resultsSource.AddOrUpdate(wrapper);

        /// <summary>
        /// Header and BoundWidth follow the ResultColumn, while MinWidth follows this control's
        /// MinColumnWidth, so one control-level setting governs every extra column.
        /// </summary>
        private void AttachColumnBindings(GridViewColumn2 actualColumn, ResultColumn column)
        {
            var binding = new Binding(nameof(column.Header)) {Source = column};
            BindingOperations.SetBinding(actualColumn, GridViewColumn.HeaderProperty, binding);

            var widthBinding = new Binding(nameof(column.ColumnWidth)) {Source = column};
            BindingOperations.SetBinding(actualColumn, GridViewColumn2.BoundWidthProperty, widthBinding);

            var minWidthBinding = new Binding(nameof(MinColumnWidth)) {Source = this};
            BindingOperations.SetBinding(actualColumn, GridViewColumn2.MinWidthProperty, minWidthBinding);
        }

        /// <summary>
        /// Throws unless it is called on the control's dispatcher thread, because it creates a
        /// ResultColumn and binds it to this control. The item becomes the column's DataContext,
        /// which is also how Remove in the source handler finds the column again.
        /// </summary>
        private ResultColumn BuildResultColumn(object context)
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException("This result column collection does not support " +
                                                    "changes from a thread different from the Dispatcher thread");
            }

            var newColumn = new ResultColumn {DataContext = context};
            var binding = new Binding(nameof(AdditionalColumnStyle)) {Source = this};

            BindingOperations.SetBinding(newColumn, StyleProperty, binding);

            return newColumn;
        }

        /// <summary>
        /// Each cell is a Grid holding a centred ContentPresenter, with a Border after it drawing a
        /// one-unit line on its right edge as a column divider. The configurer runs after the
        /// default alignments, so WrapField can override them, for example to left-align the
        /// content.
        /// </summary>
        private static DataTemplate BuildTemplate(Action<FrameworkElementFactory> contentFactoryConfigurer)
        {
            var contentTemplate = new DataTemplate();
            var rootFactory = new FrameworkElementFactory(typeof(Grid));
            var contentFactory = new FrameworkElementFactory(typeof(ContentPresenter));

            contentFactory.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
            contentFactory.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Center);
            contentFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            contentFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);

            contentFactoryConfigurer(contentFactory);

            rootFactory.AppendChild(contentFactory);

            var borderFactory = new FrameworkElementFactory(typeof(Border));

            borderFactory.SetValue(Border.BorderThicknessProperty,
                                   new Thickness(0.0, 0.0, 1.0, 0.0));

            // A resource reference rather than a fixed brush, so the divider colour follows
            // changes to the MaterialDesignDivider resource.
            borderFactory.SetResourceReference(Border.BorderBrushProperty, "MaterialDesignDivider");

            rootFactory.AppendChild(borderFactory);

            contentTemplate.VisualTree = rootFactory;
            return contentTemplate;
        }

        /// <summary>
        /// A non-null value replaces both the local and any earlier bound columns with new columns
        /// built from the sequence; null drops the bound columns and hooks the local collection
        /// again if one exists.
        /// </summary>
        private static void OnAdditionalColumnsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (LightweightResultsControl) d;
            var newSource = e.NewValue as IEnumerable;

            if (newSource is not null)
            {
                // Detaches the local collection's hookup; its ResultColumns stay in
                // _additionalColumns for a later unbind.
                instance._additionalColumnsDisposable?.Dispose();
                instance._additionalColumnsDisposable = null;
                // A source bound before this one gives up its columns too.
                instance._boundAdditionalColumnsDisposable?.Dispose();

                // A fresh collection for each bound source, so columns from an earlier source are
                // not reused.
                var columns = new ResultColumnCollection();
                var disposables = new CompositeDisposable();
                var reactiveList = newSource as INotifyCollectionChanged;

                // If the source raises collection changes, Add builds new columns, Remove drops
                // the column whose DataContext is the same object as the removed item, and Reset
                // rebuilds from the whole source; Replace and Move leave the columns as they are.
                if (reactiveList is not null)
                {
                    void Handler(object sender, NotifyCollectionChangedEventArgs args)
                    {
                        switch (args.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                foreach (var item in args.NewItems)
                                {
                                    var column = instance.BuildResultColumn(item);

                                    columns.Add(column);
                                }

                                break;
                            case NotifyCollectionChangedAction.Remove:
                                foreach (var item in args.OldItems)
                                {
                                    // DataContext and the removed item are both typed object, so
                                    // == compares references here.
                                    var column = columns.FirstOrDefault(c =>
                                                                            c.DataContext == item);

                                    if (column is not null)
                                    {
                                        columns.Remove(column);
                                    }
                                }

                                break;
                            case NotifyCollectionChangedAction.Replace:
                                break;
                            case NotifyCollectionChangedAction.Move:
                                break;
                            // The sender is the source collection, so after Clear every current
                            // item is built into a column again.
                            case NotifyCollectionChangedAction.Reset:
                                columns.Clear();

                                foreach (var item in (IEnumerable) sender)
                                {
                                    var column = instance.BuildResultColumn(item);

                                    columns.Add(column);
                                }

                                break;
                            default:
                                break;
                        }
                    }

                    // A named local function gives a single delegate instance, so the -= in
                    // Unsubscribe removes exactly the handler that += added.
                    void Unsubscribe() => reactiveList.CollectionChanged -= Handler;

                    reactiveList.CollectionChanged += Handler;

                    disposables.Add(Disposable.Create(Unsubscribe));
                }

                // Items already in the source become columns now, because collection-change events
                // only report later changes.
                foreach (var item in newSource)
                {
                    var column = instance.BuildResultColumn(item);

                    columns.Add(column);
                }

                columns.ForEveryItem(instance.AddColumn, instance.RemoveColumn)
                       .DisposeWith(disposables);

                // From this point on, the AdditionalColumns getter returns these columns.
                instance._boundAdditionalColumns = columns;
                instance._boundAdditionalColumnsDisposable = disposables;
            }
            else
            {
                // Unhooking comes first, then Clear, and the bound collection is then forgotten so
                // that the getter falls back to the local one.
                instance._boundAdditionalColumnsDisposable?.Dispose();
                instance._boundAdditionalColumns?.Clear();
                instance._boundAdditionalColumns = null;
                instance._boundAdditionalColumnsDisposable = null;

                if (instance._additionalColumns is not null)
                {
                    var disposables = new CompositeDisposable();

                    instance._additionalColumns?.ForEveryItem(instance.AddColumn, instance.RemoveColumn)
                                                .DisposeWith(disposables);

                    instance._additionalColumnsDisposable = disposables;
                }
            }
        }

        /// <summary>
        /// Disposes everything AddColumn registered for this column: its subscriptions, its cache
        /// entry, its bindings and its DisplayMemberBinding.
        /// </summary>
        private void RemoveColumn(ResultColumn column) => _columnDisposables.Dispose(column);

        private void RemoveLiveResult(ResultValueIdentifier resultValueIdentifier) =>
            _resultsSource.Remove(resultValueIdentifier);

        /// <summary>
        /// The selector wins whenever one is set; otherwise the plain template is wrapped, which
        /// may be null.
        /// </summary>
        private void SyncNameTemplate() =>
            ResultNameCellTemplate = ResultNameTemplateSelector is not null
                                         ? WrapTemplateSelector(ResultNameTemplateSelector)
                                         : WrapTemplate(ResultNameTemplate!);

        private void SyncUnitTemplate() =>
            ResultUnitCellTemplate = ResultUnitTemplateSelector is not null
                                         ? WrapTemplateSelector(ResultUnitTemplateSelector)
                                         : WrapTemplate(ResultUnitTemplate!);

        private void SyncValueTemplate() =>
            ResultValueCellTemplate = ResultValueTemplateSelector is not null
                                          ? WrapTemplateSelector(ResultValueTemplateSelector)
                                          : WrapTemplate(ResultValueTemplate!);

        /// <summary>
        /// Tears down the previous groups' subscriptions and rows before loading the new ones, so
        /// rows never mix two ResultGroups values.
        /// </summary>
        private void UpdateGroups(IEnumerable<ResultGroup>? newGroups)
        {
            if (_groupSubscription is not null)
            {
                _groupSubscription.Dispose();
                _groupSubscription = null;
            }

            if (_groupDisposables is not null)
            {
                _groupDisposables.DisposeAll();
                _groupDisposables = null;
            }

            // Clears rows that came from a non-list sequence, which have no per-group cleanup of
            // their own.
            _resultsSource.Clear();

            if (newGroups is not null)
            {
                // Only an IReadOnlyList<ResultGroup> is followed as it changes; any other sequence
                // is read once further down.
                if (newGroups is IReadOnlyList<ResultGroup> asReactiveList)
                {
                    _groupSubscription = new CompositeDisposable();
                    _groupDisposables = new KeyedCompositeDisposable<ResultGroup>();

                    var newResultSubject = new Subject<Unit>().DisposeWith(_groupSubscription);

                    // For each group, its enabled results are added and removed as rows as they
                    // change. Removing a group from the list disposes its entry, which also
                    // removes its rows.
                    asReactiveList.ForEveryReadOnlyItem(g =>
                                            {
                                                _groupDisposables.AddDisposable(g,
                                                                g.EnabledResults.ForEveryReadOnlyItem(r =>
                                                                                          {
                                                                                              newResultSubject
                                                                                                 .OnNext(Unit
                                                                                                     .Default);
                                                                                              AddLiveResult(
                                                                                                  new ResultDisplayWrapper(
                                                                                                      r, g));
                                                                                          },
                                                                                          r =>
                                                                                              RemoveLiveResult(r
                                                                                                   .Identifier)));

                                                // Rows are matched by GroupName, so any row that
                                                // carries this group's name is removed when the
                                                // group goes.
                                                _groupDisposables.AddDisposable(g,
                                                                Disposable.Create(() =>
                                                                {
                                                                    // Edit applies all of the removals as a single
                                                                    // change set, and ToList takes a copy before the
                                                                    // cache is modified.
                                                                    _resultsSource.Edit(s =>
                                                                    {
                                                                        _resultsSource.Items
                                                                           .Where(i => i.GroupName ==
                                                                                       g.GroupName)
                                                                           .ToList()
                                                                           .ForEach(s.Remove);
                                                                    });
                                                                }));
                                            },
                                            i => _groupDisposables.Dispose(i)).DisposeWith(_groupSubscription);
                }
                else
                {
                    // Snapshot only: results that are enabled or disabled later are not reflected
                    // until ResultGroups is set again.
                    foreach (var g in newGroups)
                    {
                        foreach (var r in g.EnabledResults)
                        {
                            AddLiveResult(new ResultDisplayWrapper(r, g));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Puts one line per selected row on the clipboard, with fields separated by tabs: name,
        /// value, unit, then the extra column fields. For example, a row named "Length" with value
        /// 2.5, unit "m" and one extra field 7 gives "Length\t2.5\tm\t7".
        /// </summary>
        private void WhenCopyIsRequested(object sender, ExecutedRoutedEventArgs e)
        {
            if (_listView is null)
            {
                return;
            }

            if (_listView.SelectedItems.Count == 0)
            {
                return;
            }

            var formattedString = new StringBuilder();

            // Selected items that are not IResultDisplay are skipped; rows appear in the order of
            // SelectedItems.
            foreach (var item in _listView.SelectedItems.OfType<IResultDisplay>())
            {
                formattedString.Append(item.DisplayInfo.DisplayName);
                formattedString.Append('\t');

                // A null value is left out together with its tab, and a null unit adds nothing.
                if (item.Value is not null)
                {
                    formattedString.Append(item.Value.Value);
                    formattedString.Append('\t');
                }

                if (item.Units is not null)
                {
                    formattedString.Append(item.Units);
                }

                // Only visible extra columns are in this cache, and they are enumerated in cache
                // order rather than from the sorted Columns list.
                foreach (var gridViewColumn2 in _additionalGridViewColumnsSource.Items.Select(t => t.column))
                {
                    // The key is the part of the field path between the brackets, so a field
                    // written as "[Key].Value" is looked up by "Key".
                    var field = item[gridViewColumn2.Field.Split(']')[0].TrimStart('[')];

                    // A null field is skipped, and so is its leading tab.
                    if (field is not null)
                    {
                        formattedString.Append('\t');
                        formattedString.Append(field.Value);
                    }
                }

                formattedString.AppendLine();
            }

            // Trim removes the newline after the last row, along with any leading or trailing
            // whitespace.
            Clipboard.SetText(formattedString.ToString().Trim());

            CopiedToClipboard?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// While a header gripper is being dragged, an extra column that ends up narrower than its
        /// MinWidth is set back to MinWidth. The null checks make the condition false when the drag
        /// did not come from a GridViewColumn2 header.
        /// </summary>
        private void WhenListViewHasDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;
            var headerOfThumb = (((thumb as FrameworkElement)?
                                 .TemplatedParent) as GridViewColumnHeader);

            var gridViewColumn2 = headerOfThumb?.Column as GridViewColumn2;

            if (gridViewColumn2?.ActualWidth < gridViewColumn2?.MinWidth &&
                gridViewColumn2?.ActualWidth != null &&
                gridViewColumn2?.MinWidth != null)
            {
                gridViewColumn2!.Width = gridViewColumn2.MinWidth;
            }
        }

        /// <summary>
        /// A non-empty Field binds the content to that path on the row, left-aligned with a 4-unit
        /// margin; a null or empty Field shows an empty string.
        /// </summary>
        private static DataTemplate WrapField(string field) => BuildTemplate(cf =>
        {
            if (field is not null && !string.IsNullOrEmpty(field))
            {
                cf.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                cf.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
                cf.SetValue(MarginProperty, new Thickness(4.0));
                cf.SetBinding(ContentPresenter.ContentProperty, new Binding(field));
            }
            else
            {
                cf.SetValue(ContentPresenter.ContentProperty, string.Empty);
            }
        });

        /// <summary>
        /// Wraps the given template in the divider Grid; a null template leaves the
        /// ContentPresenter to its default content display.
        /// </summary>
        private static DataTemplate WrapTemplate(DataTemplate template) =>
            BuildTemplate(cf => cf.SetValue(ContentPresenter.ContentTemplateProperty, template));

        /// <summary>
        /// Wraps the selector in the same divider Grid, so the selector picks the inner template
        /// for each row.
        /// </summary>
        private static DataTemplate WrapTemplateSelector(DataTemplateSelector templateSelector) =>
            BuildTemplate(cf => cf.SetValue(ContentPresenter.ContentTemplateSelectorProperty, templateSelector));
    }
}
