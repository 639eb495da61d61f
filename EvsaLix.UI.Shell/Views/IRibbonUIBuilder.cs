using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.ViewModels.Ribbon;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// What the loaders fill the shell with: ribbon pages and their groups, backstage buttons and
    /// tabs, status items, workspaces and accelerators. The calls may come from any thread; the
    /// shell's elements are built on its UI thread, and a build's task ends once the element is
    /// in the shell and its configuration has run. Elements of one container are kept in the
    /// order of their sort orders (equal ones in the order they were built).
    /// </summary>
    public interface IRibbonUIBuilder
    {
        /// <summary>
        /// Where the shell's elements keep their settings (e.g. a workspace's visibility).
        /// </summary>
        IPersisterSelector PersisterSelector { get; }

        /// <summary>
        /// The view model of this type from the program's graph.
        /// </summary>
        T BuildViewModel<T>() where T : class;

        void AddAccelerator(Accelerator accelerator);

        Task BuildWithDataSourcePage(Func<IRibbonPageBuilder, Task> build);

        Task BuildWithViewsPage(Func<IRibbonPageBuilder, Task> build);

        Task BuildWithOptionsBackstageTab(Func<IBackstageTabBuilder, Task> build);

        Task BuildWithRecentFilesBackstageTab(Func<IBackstageTabBuilder, Task> build);

        Task BuildBackstageButtonItem(string key, Func<IBackstageButtonBuilder, IBackstageButtonBuilder> configure);

        Task BuildStatusItem<T>(string key, RibbonStatusSide side, Func<IStatusItemBuilder<T>, IStatusItemBuilder<T>> configure) where T : class;

        /// <summary>
        /// A workspace showing the view model of this type from the graph.
        /// </summary>
        Task BuildWorkspace<T>(string key, Func<IWorkspaceBuilder<T>, IWorkspaceBuilder<T>> configure) where T : class;

        Task BuildWorkspace<T>(string key, T content, Func<IWorkspaceBuilder<T>, IWorkspaceBuilder<T>> configure) where T : class;
    }

    public interface IRibbonPageBuilder
    {
        /// <summary>
        /// A group on the page showing the view model of this type from the graph.
        /// </summary>
        Task BuildGroup<T>(string key, Func<IRibbonGroupBuilder<T>, IRibbonGroupBuilder<T>> configure) where T : class;

        Task BuildGroup<T>(string key, Action<IRibbonGroupBuilder<T>> configure) where T : class;
    }

    public interface IBackstageTabBuilder
    {
        Task BuildGroup<T>(string key, Func<IRibbonGroupBuilder<T>, IRibbonGroupBuilder<T>> configure) where T : class;

        Task BuildGroup<T>(string key, T content, Func<IRibbonGroupBuilder<T>, IRibbonGroupBuilder<T>> configure) where T : class;
    }

    /// <summary>
    /// Sets up a group; each call applies at once.
    /// </summary>
    public interface IRibbonGroupBuilder<T> where T : class
    {
        IRibbonGroupBuilder<T> WithCaption(string caption);

        IRibbonGroupBuilder<T> WithSortOrder(int sortOrder);

        IRibbonGroupBuilder<T> WithTemplate(UITemplate template);

        IRibbonGroupBuilder<T> ConfigureContent(Action<T> configure);

        IRibbonGroupBuilder<T> ConfigureGroup(Action<RibbonGroupViewModel<T>> configure);

        /// <summary>
        /// The build's task ends after the configuration's.
        /// </summary>
        IRibbonGroupBuilder<T> ConfigureGroup(Func<RibbonGroupViewModel<T>, Task> configure);

        /// <summary>
        /// The group is shown while the last value was true.
        /// </summary>
        IRibbonGroupBuilder<T> TriggerVisibility(IObservable<bool> visibility);

        /// <summary>
        /// The backstage closes at each value.
        /// </summary>
        IRibbonGroupBuilder<T> TriggerHideBackstage(IObservable<Unit> hide);
    }

    public interface IBackstageButtonBuilder
    {
        IBackstageButtonBuilder WithCommand(ICommand command);

        IBackstageButtonBuilder WithCaption(string caption);

        IBackstageButtonBuilder WithVector(IconDescriptor icon);

        IBackstageButtonBuilder WithSortOrder(int sortOrder);
    }

    public interface IStatusItemBuilder<T> where T : class
    {
        IStatusItemBuilder<T> WithSortOrder(int sortOrder);

        IStatusItemBuilder<T> WithTemplate(UITemplate template);
    }

    public interface IWorkspaceBuilder<T> where T : class
    {
        IWorkspaceBuilder<T> WithCaption(string caption);

        IWorkspaceBuilder<T> WithTemplate(UITemplate template);

        IWorkspaceBuilder<T> ConfigureWorkspace(Action<WorkspaceViewModel<T>> configure);

        /// <summary>
        /// The workspace is shown as get says, follows change, and tells set when the user hides
        /// or shows it.
        /// </summary>
        IWorkspaceBuilder<T> SynchronizeVisibility(IObservable<bool> change, Func<bool> get, Action<bool> set);

        /// <summary>
        /// Synchronizes the visibility with the content's (an <see cref="IVisibleAware"/>).
        /// </summary>
        IWorkspaceBuilder<T> SynchronizeVisibility();

        /// <summary>
        /// Keeps the visibility in the state the function gives for the workspace's setting path,
        /// restoring it now.
        /// </summary>
        IWorkspaceBuilder<T> RememberVisibility(Func<SettingPath, ISubscribableState> state);
    }
}
