namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// The data context of the shell window: its title and its content (the ribbon host).
    /// </summary>
    public class WindowViewModel : ViewModelBase
    {
        private string _title;
        private object _content;

        public string Title
        {
            get => _title;
            set => UpdateProperty(ref _title, value);
        }

        public object Content
        {
            get => _content;
            set => UpdateProperty(ref _content, value);
        }
    }
}
