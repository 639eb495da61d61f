using System.Reactive;
using ReactiveUI;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// A workspace of the dock: a captioned pane showing its content while visible, which the user
    /// may hide when hiding is allowed.
    /// </summary>
    public class WorkspaceViewModel<T> : RibbonElementViewModel where T : class
    {
        private bool _allowHiding = true;

        public WorkspaceViewModel(string key, T content)
            : base(key)
        {
            Content = content;
            HideCommand = ReactiveCommand.Create(() => { IsVisible = false; }, this.WhenAnyValue(x => x.AllowHiding));
        }

        public T Content { get; }

        public bool AllowHiding
        {
            get => _allowHiding;
            set => UpdateProperty(ref _allowHiding, value);
        }

        public ReactiveCommand<Unit, Unit> HideCommand { get; }
    }
}
