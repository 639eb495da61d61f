using System.Collections.ObjectModel;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// A page of the ribbon (or a tab of the backstage) and its groups in sort order.
    /// </summary>
    public class RibbonPageViewModel : ViewModelBase
    {
        public RibbonPageViewModel(string key, string caption)
        {
            Key = key;
            Caption = caption;
        }

        public string Key { get; }

        public string Caption { get; }

        public ObservableCollection<RibbonElementViewModel> Groups { get; } = new ObservableCollection<RibbonElementViewModel>();
    }
}
