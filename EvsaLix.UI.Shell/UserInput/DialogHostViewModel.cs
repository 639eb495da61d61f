using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.Shell.UserInput
{
    /// <summary>
    /// The dialogs of the shell window, shown over its content: one lightbox at a time (the
    /// others wait their turn), a snackbar message that goes away after a few seconds, and a
    /// progress message while work runs. Every member may be called from any thread.
    /// </summary>
    public class DialogHostViewModel : ViewModelBase, IDialogHost, ILightboxLauncher, ISnackbar, IMessageBox
    {
        private static readonly TimeSpan SnackbarDuration = TimeSpan.FromSeconds(4);
        private readonly Queue<ActionLightboxViewModel> _waitingLightboxes = new Queue<ActionLightboxViewModel>();
        private ActionLightboxViewModel _currentLightbox;
        private string _snackbarText;
        private int _snackbarVersion;
        private string _progressMessage;
        private int _progressCount;

        public IMessageBox MessageBox => this;

        public ISnackbar Snackbar => this;

        public new ILightboxLauncher LightboxLauncher => this;

        public ActionLightboxViewModel CurrentLightbox
        {
            get => _currentLightbox;
            private set => UpdateProperty(ref _currentLightbox, value);
        }

        public string SnackbarText
        {
            get => _snackbarText;
            private set => UpdateProperty(ref _snackbarText, value);
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            private set => UpdateProperty(ref _progressMessage, value);
        }

        public bool IsProgressVisible => _progressCount > 0;

        public async Task LaunchActionLightbox(Func<IActionLightbox, Task> build, Func<IActionLightbox, Task> closed)
        {
            if (build == null) throw new ArgumentNullException(nameof(build));
            await _dispatcher.InvokeAsync(async () =>
            {
                var lightbox = new ActionLightboxViewModel();
                await build(lightbox);
                if (lightbox.Actions.Count == 0)
                {
                    lightbox.AddAction("OK", isDefault: true, isDismissAction: true);
                }

                Enqueue(lightbox);
                await lightbox.Closed;
                ShowNext();
                if (closed != null)
                {
                    await closed(lightbox);
                }
            }).Task.Unwrap().ConfigureAwait(false);
        }

        public Task ShowAsync(string message, string caption, MessageBoxChoices choices, MessageBoxIcon icon)
        {
            return LaunchActionLightbox(lb =>
            {
                lb.SetContent(string.IsNullOrEmpty(caption) ? message : caption + Environment.NewLine + Environment.NewLine + message);
                lb.AddAction("OK", isDefault: true, isDismissAction: true);
                return Task.CompletedTask;
            }, null);
        }

        public void ShowSnackbarMessage(SnackbarMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            _dispatcher.InvokeAsync(async () =>
            {
                var version = ++_snackbarVersion;
                SnackbarText = message.Text;
                await Task.Delay(SnackbarDuration);
                if (version == _snackbarVersion)
                {
                    SnackbarText = null;
                }
            });
        }

        /// <summary>
        /// Shows the message with a progress indicator until the work has ended.
        /// </summary>
        public async Task ShowProgressAsync(string message, Func<Task> work)
        {
            if (work == null) throw new ArgumentNullException(nameof(work));
            await _dispatcher.InvokeAsync(() => BeginProgress(message));
            try
            {
                await work().ConfigureAwait(false);
            }
            finally
            {
                await _dispatcher.InvokeAsync(EndProgress);
            }
        }

        public IProgressUpdater NewProgressUpdater() => new ProgressUpdater(this);

        private static Dispatcher _dispatcher => ShellDispatcher.Current;

        /// <summary>
        /// Shows the progress indicator with the message; each begin is ended by one EndProgress.
        /// Called on the dispatcher.
        /// </summary>
        private void BeginProgress(string message)
        {
            _progressCount++;
            ProgressMessage = message;
            NotifyOfPropertyChange(nameof(IsProgressVisible));
        }

        private void EndProgress()
        {
            _progressCount--;
            NotifyOfPropertyChange(nameof(IsProgressVisible));
        }

        private void Enqueue(ActionLightboxViewModel lightbox)
        {
            if (CurrentLightbox == null)
            {
                CurrentLightbox = lightbox;
            }
            else
            {
                _waitingLightboxes.Enqueue(lightbox);
            }
        }

        private void ShowNext()
        {
            CurrentLightbox = _waitingLightboxes.Count > 0 ? _waitingLightboxes.Dequeue() : null;
            ClearAutomationEventsHelper.ClearIfTesting();
        }
    

        /// <summary>
        /// Progress shown in the host's progress message from Show until dismissed or disposed.
        /// </summary>
        private sealed class ProgressUpdater : IProgressUpdater
        {
            private readonly DialogHostViewModel _host;
            private string _progressMessage;
            private bool _isShown;

            public ProgressUpdater(DialogHostViewModel host)
            {
                _host = host;
            }

            public event EventHandler Cancelled;

            public bool Indeterminate { get; set; } = true;

            public bool IsCancellable { get; set; }

            public bool IsCancelled { get; private set; }

            public double Progress { get; set; }

            public string ProgressMessage
            {
                get => _progressMessage;
                set
                {
                    _progressMessage = value;
                    if (_isShown)
                    {
                        _dispatcher.InvokeAsync(() => _host.ProgressMessage = value);
                    }
                }
            }

            public void Show()
            {
                if (_isShown) return;
                _isShown = true;
                _dispatcher.InvokeAsync(() => _host.BeginProgress(_progressMessage));
            }

            public void Dismiss()
            {
                if (!_isShown) return;
                _isShown = false;
                _dispatcher.InvokeAsync(_host.EndProgress);
            }

            public void Dispose() => Dismiss();
        }
    }
}
