using System.Collections.ObjectModel;
using EvsaLix.UI.Shell.UserInput;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// The content of the shell window: the ribbon's pages (data source and views), the
    /// backstage, the status bar's items on either side, the dock of workspaces, the accelerators
    /// and the dialog host, all filled by the loaders through the ribbon builder.
    /// </summary>
    public class RibbonHostViewModel : ViewModelBase
    {
        private RibbonPageViewModel _selectedPage;
        private double _startProgress;
        private bool _isStarting;

        public RibbonHostViewModel(DialogHostViewModel dialogHost)
        {
            DialogHost = dialogHost;
            DataSourcePage = new RibbonPageViewModel("DataSource", "Data Source");
            ViewsPage = new RibbonPageViewModel("Views", "Views");
            Pages.Add(DataSourcePage);
            Pages.Add(ViewsPage);
            _selectedPage = DataSourcePage;
        }

        public ObservableCollection<RibbonPageViewModel> Pages { get; } = new ObservableCollection<RibbonPageViewModel>();

        public RibbonPageViewModel DataSourcePage { get; }

        public RibbonPageViewModel ViewsPage { get; }

        public RibbonPageViewModel SelectedPage
        {
            get => _selectedPage;
            set => UpdateProperty(ref _selectedPage, value);
        }

        public BackstageViewModel Backstage { get; } = new BackstageViewModel();

        public ObservableCollection<RibbonElementViewModel> LeftStatusItems { get; } = new ObservableCollection<RibbonElementViewModel>();

        public ObservableCollection<RibbonElementViewModel> RightStatusItems { get; } = new ObservableCollection<RibbonElementViewModel>();

        public DockViewModel Dock { get; } = new DockViewModel();

        public ObservableCollection<Accelerator> Accelerators { get; } = new ObservableCollection<Accelerator>();

        public DialogHostViewModel DialogHost { get; }

        /// <summary>
        /// Whether the background runners are still starting, and how far they have come (0–100).
        /// </summary>
        public bool IsStarting
        {
            get => _isStarting;
            set => UpdateProperty(ref _isStarting, value);
        }

        public double StartProgress
        {
            get => _startProgress;
            set => UpdateProperty(ref _startProgress, value);
        }
    }
}
