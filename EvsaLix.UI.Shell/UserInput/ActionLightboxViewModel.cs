/*
 * Holds what one lightbox shows and signals when it is done. The dialog host builds it through the
 * IActionLightbox methods, queues it, and awaits Closed. Every AddAction overload ends in a
 * ReactiveCommand wrapped in a LightboxActionViewModel. Running any of these commands completes
 * the shared _closed source, so the first action chosen closes the lightbox and later ones do
 * nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.UI.Templating;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace EvsaLix.UI.Shell.UserInput
{
    /// <summary>
    /// A lightbox over the shell: a caption, a text or a view, and a row of actions; choosing an
    /// action runs it and closes the lightbox.
    /// </summary>
    public class ActionLightboxViewModel : ViewModelBase, IActionLightbox
    {
        /// <summary>
        /// Continuations of Closed run asynchronously, so code awaiting it does not run inline
        /// inside TrySetResult within the executing command.
        /// </summary>
        private readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private string _caption;
        private string _content;
        private object _contentViewModel;
        private UITemplate _contentTemplate;

        /// <summary>
        /// Set from the chosen action's dismiss flag before that action runs, so the action and the
        /// code awaiting Closed can read it; commands from the ICommand overload leave it
        /// unchanged.
        /// </summary>
        public bool IsDismissed { get; private set; }

        public string Caption
        {
            get => _caption;
            set => UpdateProperty(ref _caption, value);
        }

        public string Content
        {
            get => _content;
            private set => UpdateProperty(ref _content, value);
        }

        /// <summary>
        /// The view model shown through <see cref="ContentTemplate"/> in place of the text.
        /// </summary>
        public object ContentViewModel
        {
            get => _contentViewModel;
            private set => UpdateProperty(ref _contentViewModel, value);
        }

        public UITemplate ContentTemplate
        {
            get => _contentTemplate;
            private set => UpdateProperty(ref _contentTemplate, value);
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

        public void SetContent(object viewModel, UITemplate template)
        {
            // The template is set before the view model, so when ContentViewModel changes its
            // template is already in place.
            ContentTemplate = template;
            ContentViewModel = viewModel;
        }

        public void AddAction(string text, Action<IActionLightbox> action = null, bool isDefault = false, bool dismissAction = false, IconDescriptor icon = null, bool addAsCloseButton = false, bool primaryAction = false, bool isFocused = false)
        {
            // Folds the extra flags: any of isDefault, primaryAction or isFocused makes the action
            // default, and dismissAction or addAsCloseButton makes it a dismiss (cancel) action;
            // for example primaryAction alone gives isDefault true.
            AddAction(text, action, null, isDefault || primaryAction || isFocused, dismissAction || addAsCloseButton);
        }

        public void AddAction(string text, Action<IActionLightbox> action, IObservable<bool> canExecute, bool isDefault = false, bool dismissAction = false)
        {
            var isDismiss = dismissAction;
            var command = ReactiveCommand.Create(() =>
            {
                // Only the first chosen action runs; once Closed has ended, every command returns
                // at once.
                if (_closed.Task.IsCompleted) return;
                IsDismissed = isDismiss;
                try
                {
                    action?.Invoke(this);
                }
                finally
                {
                    // In finally so the lightbox closes even when the action throws.
                    _closed.TrySetResult(true);
                }
            }, canExecute);
            Actions.Add(new LightboxActionViewModel(text, command, isDefault, isDismiss));
        }

        public void AddAction(string text, bool isCancelAction, bool isDefault = false)
        {
            // A cancel action here is a dismiss action with no callback.
            AddAction(text, null, isDefault, isCancelAction);
        }

        public void AddAction(string text, ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            // CanExecute starts from the command's current state and is read again on each
            // CanExecuteChanged, with a null parameter as in Execute.
            var canExecute = Observable.FromEventPattern(h => command.CanExecuteChanged += h, h => command.CanExecuteChanged -= h)
                                       .Select(_ => command.CanExecute(null))
                                       .StartWith(command.CanExecute(null));
            var action = ReactiveCommand.Create(() =>
            {
                if (_closed.Task.IsCompleted) return;
                try
                {
                    command.Execute(null);
                }
                finally
                {
                    _closed.TrySetResult(true);
                }
            }, canExecute);
            // Such actions are never default or cancel.
            Actions.Add(new LightboxActionViewModel(text, action, false, false));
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
