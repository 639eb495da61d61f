/*
 * Holds the backstage's open state, its buttons and its tabs. The constructor creates the Recent
 * and Options tabs in that order and selects Recent, and the two commands only change IsOpen.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// The backstage (the ribbon's file menu): buttons such as Open and Save, and tabs such as the
    /// recent files and the options.
    /// </summary>
    public class BackstageViewModel : ViewModelBase
    {
        private bool _isOpen;
        private RibbonPageViewModel _selectedTab;

        public BackstageViewModel()
        {
            RecentFilesTab = new RibbonPageViewModel("RecentFiles", "Recent");
            OptionsTab = new RibbonPageViewModel("Options", "Options");
            Tabs.Add(RecentFilesTab);
            Tabs.Add(OptionsTab);
            // Set through the field, so no change is raised while the object is being built.
            _selectedTab = RecentFilesTab;
            // Each command sets IsOpen to a fixed value, so running Open twice leaves the
            // backstage open.
            OpenCommand = ReactiveCommand.Create(() => { IsOpen = true; });
            CloseCommand = ReactiveCommand.Create(() => { IsOpen = false; });
        }

        public bool IsOpen
        {
            get => _isOpen;
            set => UpdateProperty(ref _isOpen, value);
        }

        public ObservableCollection<RibbonElementViewModel> Buttons { get; } = new ObservableCollection<RibbonElementViewModel>();

        /// <summary>
        /// Holds the two tabs from the constructor; RecentFilesTab and OptionsTab point at the same
        /// objects.
        /// </summary>
        public ObservableCollection<RibbonPageViewModel> Tabs { get; } = new ObservableCollection<RibbonPageViewModel>();

        public RibbonPageViewModel RecentFilesTab { get; }

        public RibbonPageViewModel OptionsTab { get; }

        public RibbonPageViewModel SelectedTab
        {
            get => _selectedTab;
            set => UpdateProperty(ref _selectedTab, value);
        }

        public ReactiveCommand<Unit, Unit> OpenCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    }
}
