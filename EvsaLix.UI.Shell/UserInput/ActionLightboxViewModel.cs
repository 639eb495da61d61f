using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace EvsaLix.UI.Shell.UserInput
{
    /// <summary>
    /// A lightbox over the shell: a text and a row of actions; choosing an action runs it and
    /// closes the lightbox.
    /// </summary>
    public class ActionLightboxViewModel : ViewModelBase, IActionLightbox
    {
        private readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private string _content;

        public bool IsDismissed { get; private set; }

        public string Content
        {
            get => _content;
            private set => UpdateProperty(ref _content, value);
        }

        public ObservableCollection<LightboxActionViewModel> Actions { get; } = new ObservableCollection<LightboxActionViewModel>();

        /// <summary>
        /// Ends when an action was chosen.
        /// </summary>
        internal Task Closed => _closed.Task;

        public void SetContent(string content)
        {
            Content = content;
        }

        public void AddAction(string text, Action<IActionLightbox> action = null, bool isDefault = false, bool isDismissAction = false)
        {
            var command = ReactiveCommand.Create(() =>
            {
                if (_closed.Task.IsCompleted) return;
                IsDismissed = isDismissAction;
                try
                {
                    action?.Invoke(this);
                }
                finally
                {
                    _closed.TrySetResult(true);
                }
            });
            Actions.Add(new LightboxActionViewModel(text, command, isDefault, isDismissAction));
        }
    }

    public class LightboxActionViewModel
    {
        public LightboxActionViewModel(string text, ReactiveCommand<Unit, Unit> command, bool isDefault, bool isCancel)
        {
            Text = text;
            Command = command;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public string Text { get; }

        public ReactiveCommand<Unit, Unit> Command { get; }

        public bool IsDefault { get; }

        public bool IsCancel { get; }
    }
}
