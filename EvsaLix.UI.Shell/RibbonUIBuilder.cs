/*
 * Builds ribbon groups, backstage buttons, status items, workspaces and accelerators into a shared
 * RibbonHostViewModel. Each build method creates a view model (content from the CompositionGraph
 * unless given), attaches a tool tip, lets the caller configure it through a small fluent builder
 * and inserts it by sort order, all on the UI thread reached through ShellDispatcher. A scope from
 * CreateScope shares the graph and host but records each element with the list it went into and
 * each accelerator it added, so RemoveBuiltAsync can take them out and dispose the elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;
using ReactiveUI;

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// Fills the ribbon host with what the loaders build. Content view models come from the
    /// graph, and every change to the host is made on the shell's UI thread. A scope (see
    /// <see cref="CreateScope"/>) remembers what was built through it, so it can be removed again.
    /// </summary>
    public class RibbonUIBuilder : IRibbonUIBuilder
    {
        private readonly CompositionGraph _graph;
        private readonly RibbonHostViewModel _host;
        private readonly IToolTipBuilder _toolTipBuilder;
        /// <summary>
        /// Scope records: each built element mapped to the host list it was inserted into. Both
        /// this and the accelerator list are null on a builder made by the public constructor, and
        /// the null checks in Add and AddAccelerator then skip recording.
        /// </summary>
        private readonly Dictionary<object, IList<RibbonElementViewModel>> _builtElements;
        private readonly List<Accelerator> _builtAccelerators;

        public RibbonUIBuilder(CompositionGraph graph, RibbonHostViewModel host)
        {
            _graph = graph ?? throw new ArgumentNullException(nameof(graph));
            _host = host ?? throw new ArgumentNullException(nameof(host));
            // A tool-tip builder is taken from the graph only when that type is registered;
            // otherwise it stays null and NewElement sets every tool tip to null.
            _toolTipBuilder = graph.GetRegistration(typeof(IToolTipBuilder)) == null ? null : graph.GetInstance<IToolTipBuilder>();
        }

        /// <summary>
        /// Shares the parent's graph, host and tool-tip builder but starts with its own empty
        /// records, so a scope tracks only what is built through it.
        /// </summary>
        private RibbonUIBuilder(RibbonUIBuilder parent)
        {
            _graph = parent._graph;
            _host = parent._host;
            _toolTipBuilder = parent._toolTipBuilder;
            _builtElements = new Dictionary<object, IList<RibbonElementViewModel>>();
            _builtAccelerators = new List<Accelerator>();
        }

        /// <summary>
        /// Resolved from the graph on each read, not cached.
        /// </summary>
        public IPersisterSelector PersisterSelector => _graph.GetInstance<IPersisterSelector>();

        /// <summary>
        /// The elements and accelerators built through this scope so far.
        /// </summary>
        internal IReadOnlyList<RibbonElementViewModel> BuiltElements
        {
            get
            {
                lock (_builtElements)
                {
                    // The keys are copied under the lock, so callers get a snapshot that later
                    // builds or removals do not change.
                    return _builtElements.Keys.Cast<RibbonElementViewModel>().ToList();
                }
            }
        }

        public T BuildViewModel<T>() where T : class
        {
            var dispatcher = ShellDispatcher.Current;
            // Off the UI thread the call blocks until the dispatcher has created the instance, so
            // view models are made on the UI thread.
            return dispatcher.CheckAccess() ? _graph.GetInstance<T>() : dispatcher.Invoke(() => _graph.GetInstance<T>());
        }

        /// <summary>
        /// An instance of the type from the graph, made on the UI thread.
        /// </summary>
        internal object BuildInstance(Type type)
        {
            var dispatcher = ShellDispatcher.Current;
            return dispatcher.CheckAccess() ? _graph.GetInstance(type) : dispatcher.Invoke(() => _graph.GetInstance(type));
        }

        public void AddAccelerator(Accelerator accelerator)
        {
            if (accelerator == null) throw new ArgumentNullException(nameof(accelerator));
            // OnUIThread is synchronous, so the accelerator is already in the host collection when
            // it is recorded and when this method returns.
            OnUIThread(() => _host.Accelerators.Add(accelerator));
            if (_builtAccelerators != null)
            {
                lock (_builtAccelerators)
                {
                    _builtAccelerators.Add(accelerator);
                }
            }
        }

        public Task BuildWithDataSourcePage(Func<IRibbonPageBuilder, Task> build)
        {
            if (build == null) throw new ArgumentNullException(nameof(build));
            // The callback runs on the caller's thread; each group it builds moves to the UI
            // thread inside BuildGroupCore.
            return build(new PageBuilder(this, _host.DataSourcePage.Groups));
        }

        public Task BuildWithViewsPage(Func<IRibbonPageBuilder, Task> build)
        {
            if (build == null) throw new ArgumentNullException(nameof(build));
            return build(new PageBuilder(this, _host.ViewsPage.Groups));
        }

        public Task BuildWithOptionsBackstageTab(Func<IBackstageTabBuilder, Task> build)
        {
            if (build == null) throw new ArgumentNullException(nameof(build));
            // The same PageBuilder serves backstage tabs, writing into the tab's group list.
            return build(new PageBuilder(this, _host.Backstage.OptionsTab.Groups));
        }

        public Task BuildWithRecentFilesBackstageTab(Func<IBackstageTabBuilder, Task> build)
        {
            if (build == null) throw new ArgumentNullException(nameof(build));
            return build(new PageBuilder(this, _host.Backstage.RecentFilesTab.Groups));
        }

        public Task BuildBackstageButtonItem(string key, Func<IBackstageButtonBuilder, IBackstageButtonBuilder> configure)
        {
            if (configure == null) throw new ArgumentNullException(nameof(configure));
            return OnUIThreadAsync(() =>
            {
                // Created, configured and inserted in one UI-thread step, so the sort order set by
                // configure decides the position.
                var button = NewElement(new BackstageButtonViewModel(key));
                configure(new BackstageButtonBuilder(button));
                Add(_host.Backstage.Buttons, button);
                return Task.CompletedTask;
            });
        }

        public Task BuildStatusItem<T>(string key, RibbonStatusSide side, Func<IStatusItemBuilder<T>, IStatusItemBuilder<T>> configure) where T : class
        {
            if (configure == null) throw new ArgumentNullException(nameof(configure));
            return OnUIThreadAsync(() =>
            {
                // Status item content always comes from the graph.
                var item = NewElement(new StatusItemViewModel<T>(key, side, _graph.GetInstance<T>()));
                configure(new StatusItemBuilder<T>(item));
                // Left goes to the left list; any other side goes to the right list.
                Add(side == RibbonStatusSide.Left ? _host.LeftStatusItems : _host.RightStatusItems, item);
                return Task.CompletedTask;
            });
        }

        public Task BuildWorkspace<T>(string key, Func<IWorkspaceBuilder<T>, IWorkspaceBuilder<T>> configure) where T : class
        {
            // Passing null content makes the other overload take the content from the graph.
            return BuildWorkspace(key, null, configure);
        }

        public Task BuildWorkspace<T>(string key, T content, Func<IWorkspaceBuilder<T>, IWorkspaceBuilder<T>> configure) where T : class
        {
            if (configure == null) throw new ArgumentNullException(nameof(configure));
            return OnUIThreadAsync(() =>
            {
                var workspace = NewElement(new WorkspaceViewModel<T>(key, content ?? _graph.GetInstance<T>()));
                configure(new WorkspaceBuilder<T>(workspace));
                Add(_host.Dock.Workspaces, workspace);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// A builder into the same shell that remembers what is built through it.
        /// </summary>
        internal RibbonUIBuilder CreateScope() => new RibbonUIBuilder(this);

        /// <summary>
        /// Removes (and disposes) what was built through this scope.
        /// </summary>
        internal Task RemoveBuiltAsync()
        {
            return OnUIThreadAsync(() =>
            {
                // The records are taken and cleared under the lock, so anything recorded
                // afterwards is left for a later call.
                KeyValuePair<object, IList<RibbonElementViewModel>>[] elements;
                lock (_builtElements)
                {
                    elements = _builtElements.ToArray();
                    _builtElements.Clear();
                }

                foreach (var element in elements)
                {
                    var viewModel = (RibbonElementViewModel)element.Key;
                    // Each element leaves the exact list recorded for it in Add, then is disposed.
                    element.Value.Remove(viewModel);
                    viewModel.Dispose();
                }

                lock (_builtAccelerators)
                {
                    foreach (var accelerator in _builtAccelerators)
                    {
                        // Removing from the host collection raises its change notification; a
                        // window following it through FollowAccelerators drops the matching
                        // bindings.
                        _host.Accelerators.Remove(accelerator);
                    }

                    _builtAccelerators.Clear();
                }

                return Task.CompletedTask;
            });
        }

        private TElement NewElement<TElement>(TElement element) where TElement : RibbonElementViewModel
        {
            // Tool tips are looked up by the element's key.
            element.ToolTip = _toolTipBuilder?.BuildToolTip(element.Key);
            return element;
        }

        /// <summary>
        /// Adds the element after those whose sort order is not greater.
        /// </summary>
        private void Add(IList<RibbonElementViewModel> elements, RibbonElementViewModel element)
        {
            // Scans past every element whose SortOrder is less than or equal: for orders [0, 10,
            // 10, 20] a new 10 stops at index 3, after both tens and before 20, so equal orders
            // keep their arrival order and a sorted list stays sorted.
            var index = 0;
            while (index < elements.Count && elements[index].SortOrder <= element.SortOrder)
            {
                index++;
            }

            elements.Insert(index, element);
            if (_builtElements != null)
            {
                lock (_builtElements)
                {
                    // The list is remembered with the element because RemoveBuiltAsync must remove
                    // it from that very collection.
                    _builtElements[element] = elements;
                }
            }
        }

        /// <summary>
        /// Runs inline on the UI thread, otherwise blocks on Dispatcher.Invoke until the action has
        /// run.
        /// </summary>
        private static void OnUIThread(Action action)
        {
            var dispatcher = ShellDispatcher.Current;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        private static Task OnUIThreadAsync(Func<Task> action)
        {
            var dispatcher = ShellDispatcher.Current;
            // On the UI thread the action runs at once. Otherwise InvokeAsync of a Task-returning
            // function gives a task of a task, and Unwrap yields one that ends when the inner task
            // ends, so callers also wait for asynchronous group configurations.
            return dispatcher.CheckAccess() ? action() : dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        /// <summary>
        /// Serves both ribbon pages and backstage tabs, since both only receive groups into an
        /// observable collection.
        /// </summary>
        private sealed class PageBuilder : IRibbonPageBuilder, IBackstageTabBuilder
        {
            private readonly RibbonUIBuilder _builder;
            private readonly ObservableCollection<RibbonElementViewModel> _groups;

            public PageBuilder(RibbonUIBuilder builder, ObservableCollection<RibbonElementViewModel> groups)
            {
                _builder = builder;
                _groups = groups;
            }

            public Task BuildGroup<T>(string key, Func<IRibbonGroupBuilder<T>, IRibbonGroupBuilder<T>> configure) where T : class
            {
                if (configure == null) throw new ArgumentNullException(nameof(configure));
                // The fluent return value is dropped; only the calls made on the builder matter.
                return BuildGroupCore<T>(key, null, gb => configure(gb));
            }

            public Task BuildGroup<T>(string key, Action<IRibbonGroupBuilder<T>> configure) where T : class
            {
                if (configure == null) throw new ArgumentNullException(nameof(configure));
                return BuildGroupCore(key, null, configure);
            }

            public Task BuildGroup<T>(string key, T content, Func<IRibbonGroupBuilder<T>, IRibbonGroupBuilder<T>> configure) where T : class
            {
                if (configure == null) throw new ArgumentNullException(nameof(configure));
                return BuildGroupCore<T>(key, content, gb => configure(gb));
            }

            private Task BuildGroupCore<T>(string key, T content, Action<IRibbonGroupBuilder<T>> configure) where T : class
            {
                return OnUIThreadAsync(() =>
                {
                    // Content comes from the caller, or else from the graph, on the UI thread.
                    var group = _builder.NewElement(new RibbonGroupViewModel<T>(key, content ?? _builder._graph.GetInstance<T>()));
                    var groupBuilder = new GroupBuilder<T>(group, _builder._host.Backstage);
                    // Configuration runs before insertion, so WithSortOrder decides where Add
                    // places the group; a sort order changed later, for instance inside an
                    // asynchronous ConfigureGroup, does not move it.
                    configure(groupBuilder);
                    _builder.Add(_groups, group);
                    // The returned task ends when every asynchronous ConfigureGroup task has
                    // ended; with none it is already complete.
                    return Task.WhenAll(groupBuilder.Configurations);
                });
            }
        }

        private sealed class GroupBuilder<T> : IRibbonGroupBuilder<T> where T : class
        {
            private readonly RibbonGroupViewModel<T> _group;
            private readonly BackstageViewModel _backstage;

            public GroupBuilder(RibbonGroupViewModel<T> group, BackstageViewModel backstage)
            {
                _group = group;
                _backstage = backstage;
            }

            /// <summary>
            /// Tasks started by the Task-returning ConfigureGroup overload, collected so
            /// BuildGroupCore can wait for them.
            /// </summary>
            public List<Task> Configurations { get; } = new List<Task>();

            public IRibbonGroupBuilder<T> WithCaption(string caption)
            {
                _group.Caption = caption;
                return this;
            }

            public IRibbonGroupBuilder<T> WithSortOrder(int sortOrder)
            {
                _group.SortOrder = sortOrder;
                return this;
            }

            public IRibbonGroupBuilder<T> WithTemplate(UITemplate template)
            {
                _group.Template = template;
                return this;
            }

            public IRibbonGroupBuilder<T> ConfigureContent(Action<T> configure)
            {
                configure?.Invoke(_group.Content);
                return this;
            }

            public IRibbonGroupBuilder<T> ConfigureGroup(Action<RibbonGroupViewModel<T>> configure)
            {
                configure?.Invoke(_group);
                return this;
            }

            public IRibbonGroupBuilder<T> ConfigureGroup(Func<RibbonGroupViewModel<T>, Task> configure)
            {
                if (configure != null)
                {
                    // The function is called at once, on the UI thread, and only its task is kept.
                    Configurations.Add(configure(_group));
                }

                return this;
            }

            public IRibbonGroupBuilder<T> TriggerVisibility(IObservable<bool> visibility)
            {
                // Each value from the observable sets the group's visibility; the subscription is
                // handed to DisposeWith with the group.
                visibility.Subscribe(v => _group.IsVisible = v).DisposeWith(_group);
                return this;
            }

            public IRibbonGroupBuilder<T> TriggerHideBackstage(IObservable<Unit> hide)
            {
                // Any value from hide closes the backstage the group was built with.
                hide.Subscribe(_ => _backstage.IsOpen = false).DisposeWith(_group);
                return this;
            }
        }

        private sealed class BackstageButtonBuilder : IBackstageButtonBuilder
        {
            private readonly BackstageButtonViewModel _button;

            public BackstageButtonBuilder(BackstageButtonViewModel button) => _button = button;

            public IBackstageButtonBuilder WithCommand(ICommand command)
            {
                _button.Command = command;
                return this;
            }

            public IBackstageButtonBuilder WithCaption(string caption)
            {
                _button.Caption = caption;
                return this;
            }

            public IBackstageButtonBuilder WithVector(IconDescriptor icon)
            {
                _button.Icon = icon;
                return this;
            }

            public IBackstageButtonBuilder WithSortOrder(int sortOrder)
            {
                _button.SortOrder = sortOrder;
                return this;
            }
        }

        private sealed class StatusItemBuilder<T> : IStatusItemBuilder<T> where T : class
        {
            private readonly StatusItemViewModel<T> _item;

            public StatusItemBuilder(StatusItemViewModel<T> item) => _item = item;

            public IStatusItemBuilder<T> WithSortOrder(int sortOrder)
            {
                _item.SortOrder = sortOrder;
                return this;
            }

            public IStatusItemBuilder<T> WithTemplate(UITemplate template)
            {
                _item.Template = template;
                return this;
            }
        }

        private sealed class WorkspaceBuilder<T> : IWorkspaceBuilder<T> where T : class
        {
            /// <summary>
            /// Entry name for the visibility under the workspace's setting path.
            /// </summary>
            private const string IsVisibleKey = "IsVisible";
            private readonly WorkspaceViewModel<T> _workspace;
            /// <summary>
            /// Set by RememberVisibility and read by SynchronizeVisibility, so RememberVisibility
            /// has to be called first for the remembered value to reach the content.
            /// </summary>
            private bool _isVisibilityRemembered;

            public WorkspaceBuilder(WorkspaceViewModel<T> workspace) => _workspace = workspace;

            public IWorkspaceBuilder<T> WithCaption(string caption)
            {
                _workspace.Caption = caption;
                return this;
            }

            public IWorkspaceBuilder<T> WithTemplate(UITemplate template)
            {
                _workspace.Template = template;
                return this;
            }

            public IWorkspaceBuilder<T> ConfigureWorkspace(Action<WorkspaceViewModel<T>> configure)
            {
                configure?.Invoke(_workspace);
                return this;
            }

            /// <summary>
            /// A remembered visibility is handed to the content; otherwise the workspace takes the
            /// content's.
            /// </summary>
            public IWorkspaceBuilder<T> SynchronizeVisibility(IObservable<bool> change, Func<bool> get, Action<bool> set)
            {
                if (change == null) throw new ArgumentNullException(nameof(change));
                if (get == null) throw new ArgumentNullException(nameof(get));
                if (set == null) throw new ArgumentNullException(nameof(set));
                // Example: remembered as hidden while the content reports visible, set(false)
                // hides the content; without remembering, the same content would make the
                // workspace visible.
                if (_isVisibilityRemembered)
                {
                    set(_workspace.IsVisible);
                }
                else
                {
                    _workspace.IsVisible = get();
                }

                // Changes flow both ways: content changes reach the workspace, and workspace
                // changes go to set. Skip(1) drops the value WhenAnyValue emits on subscribing,
                // which was just aligned above.
                change.Subscribe(v => _workspace.IsVisible = v).DisposeWith(_workspace);
                _workspace.WhenAnyValue(w => w.IsVisible).Skip(1).Subscribe(set).DisposeWith(_workspace);
                return this;
            }

            public IWorkspaceBuilder<T> SynchronizeVisibility()
            {
                // Content that is not IVisibleAware cannot be synchronized this way, so an
                // InvalidOperationException naming the workspace key is thrown.
                if (!(_workspace.Content is IVisibleAware visibleAware))
                {
                    throw new InvalidOperationException($"The content of workspace {_workspace.Key} does not tell its visibility.");
                }

                return SynchronizeVisibility(visibleAware.VisibleChange, () => visibleAware.IsVisible, v => visibleAware.IsVisible = v);
            }

            public IWorkspaceBuilder<T> RememberVisibility(Func<SettingPath, ISubscribableState> state)
            {
                if (state == null) throw new ArgumentNullException(nameof(state));
                // Each workspace gets its own state under Shell, Workspaces and its key.
                var workspaceState = state(SettingPath.Create("Shell", "Workspaces", _workspace.Key));
                // The IsVisible entry is subscribed with the workspace's later visibility changes,
                // the current value skipped, and with a setter that writes values onto the
                // workspace.
                workspaceState.Subscribe(IsVisibleKey, _workspace.WhenAnyValue(w => w.IsVisible).Skip(1), v => _workspace.IsVisible = v, true);
                workspaceState.DisposeWith(_workspace);
                _isVisibilityRemembered = true;
                return this;
            }
        }
    }
}
