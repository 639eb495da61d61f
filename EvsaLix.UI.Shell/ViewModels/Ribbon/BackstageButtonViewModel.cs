using System.Windows.Input;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// A button of the backstage; choosing it runs its command and closes the backstage.
    /// </summary>
    public class BackstageButtonViewModel : RibbonElementViewModel
    {
        private ICommand _command;
        private IconDescriptor _icon;

        public BackstageButtonViewModel(string key)
            : base(key)
        {
        }

        public ICommand Command
        {
            get => _command;
            set => UpdateProperty(ref _command, value);
        }

        public IconDescriptor Icon
        {
            get => _icon;
            set => UpdateProperty(ref _icon, value);
        }
    }
}
