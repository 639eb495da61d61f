using System.Windows.Input;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// A group of a ribbon page or backstage tab showing its content; the caption becomes a
    /// button when the group has a caption command.
    /// </summary>
    public class RibbonGroupViewModel<T> : RibbonElementViewModel where T : class
    {
        private ICommand _captionCommand;

        public RibbonGroupViewModel(string key, T content)
            : base(key)
        {
            Content = content;
        }

        public T Content { get; }

        public ICommand CaptionCommand
        {
            get => _captionCommand;
            set => UpdateProperty(ref _captionCommand, value);
        }
    }
}
