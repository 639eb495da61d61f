/*
 * Queues and shows the shell's lightboxes, alerts, snackbar text and progress state, and marshals
 * each change onto the shell dispatcher so the bound properties and collections change on its
 * thread. A lightbox launched while another is shown waits in _waitingLightboxes. The launch task
 * stays pending until that lightbox's Closed ends, after which ShowNext brings up the next one.
 * Alerts are kept in _alerts alongside the bound Alerts collection at the same indices. Progress
 * from ShowProgressAsync and from ProgressUpdater shares one counter, so the indicator stays until
 * every BeginProgress has had its EndProgress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvsaLix.Extensions;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.Shell.UserInput
{
    /// <summary>
    /// The dialogs of the shell window, shown over its content: one lightbox at a time (the
    /// others wait their turn, the higher priorities first), a snackbar message that goes away
    /// after a few seconds, alerts that stay until taken down (the higher priorities first), and a
    /// progress message while work runs. Every member may be called from any thread.
    /// </summary>
    public class DialogHostViewModel : ViewModelBase, IDialogHost, ILightboxLauncher, ISnackbar, IMessageBox, IAlertBar
    {
        /// <summary>
        /// How long a snackbar message stays unless a newer one replaces it.
        /// </summary>
        private static readonly TimeSpan SnackbarDuration = TimeSpan.FromSeconds(4);
        private readonly List<KeyValuePair<UserInputPriority, ActionLightboxViewModel>> _waitingLightboxes = new List<KeyValuePair<UserInputPriority, ActionLightboxViewModel>>();
        /// <summary>
        /// Mirrors Alerts index for index, with each alert's priority, so both lists are inserted
        /// into and removed from at the same index.
        /// </summary>
        private readonly List<KeyValuePair<UserInputPriority, AlertMessage>> _alerts = new List<KeyValuePair<UserInputPriority, AlertMessage>>();
        private ActionLightboxViewModel _currentLightbox;
        private string _snackbarText;
        /// <summary>
        /// Counts snackbar messages; a pending clear acts only if no newer message has come since.
        /// </summary>
        private int _snackbarVersion;
        private string _progressMessage;
        private bool _isProgressIndeterminate = true;
        private double _progressValue;
        /// <summary>
        /// Number of begun, not yet ended progress displays; IsProgressVisible is true while it is
        /// above zero.
        /// </summary>
        private int _progressCount;

        public IMessageBox MessageBox => this;

        public ISnackbar Snackbar => this;

        public IAlertBar AlertBar => this;

        /// <summary>
        /// The alerts shown, the highest priority first.
        /// </summary>
        public ObservableCollection<AlertMessage> Alerts { get; } = new ObservableCollection<AlertMessage>();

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

        /// <summary>
        /// The progress shows no share done, only that work runs.
        /// </summary>
        public bool IsProgressIndeterminate
        {
            get => _isProgressIndeterminate;
            private set => UpdateProperty(ref _isProgressIndeterminate, value);
        }

        /// <summary>
        /// The share done, from 0 to 1, while the progress is not indeterminate.
        /// </summary>
        public double ProgressValue
        {
            get => _progressValue;
            private set => UpdateProperty(ref _progressValue, value);
        }

        public bool IsProgressVisible => _progressCount > 0;

        public async Task LaunchActionLightbox(Func<IActionLightbox, Task> build, Func<IActionLightbox, Task> closed = null, UserInputPriority priority = UserInputPriority.Normal)
        {
            if (build == null) throw new ArgumentNullException(nameof(build));
            // Dispatcher.InvokeAsync on an async lambda yields an operation whose Task is a Task
            // of Task; Unwrap makes the awaited task end only after the whole lambda has finished,
            // including the wait for Closed and the closed callback. Awaits inside the lambda
            // resume on the dispatcher thread.
            await _dispatcher.InvokeAsync(async () =>
            {
                var lightbox = new ActionLightboxViewModel();
                await build(lightbox);
                // A lightbox built without actions still gets an OK action, so the user has a way
                // to close it and Closed can end.
                if (lightbox.Actions.Count == 0)
                {
                    lightbox.AddAction("OK", isDefault: true, dismissAction: true);
                }

                Enqueue(lightbox, priority);
                await lightbox.Closed;
                // ShowNext runs before the closed callback, so the next waiting lightbox appears
                // without waiting for that callback.
                ShowNext();
                if (closed != null)
                {
                    await closed(lightbox);
                }
            }).Task.Unwrap().ConfigureAwait(false);
        }

        public Task ShowAsync(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return LaunchActionLightbox(lb =>
            {
                lb.Caption = caption;
                lb.SetContent(message);
                // ClosePick gives a Close button and every other choice an OK button; either one
                // is default and dismisses.
                lb.AddAction(choices == MessageBoxChoices.ClosePick ? SPResource.Close : "OK", isDefault: true, dismissAction: true);
                return Task.CompletedTask;
            });
        }

        public void Show(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            // The caller does not wait for the lightbox to close.
            ShowAsync(message, caption, choices, icon).Forget();
        }

        public IDisposable ShowAlert(AlertMessage message, UserInputPriority priority = UserInputPriority.Normal)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var entry = new KeyValuePair<UserInputPriority, AlertMessage>(priority, message);
            _dispatcher.InvokeAsync(() =>
            {
                // After the alerts of the same or a higher priority.
                var index = _alerts.FindIndex(a => a.Key < priority);
                // FindIndex finds the first alert of lower priority; if there is none it gives -1,
                // and the alert goes at the end. With priorities P2, P1, P1 (P2 higher), a new P2
                // lands at index 1 and a new P1 at index 3.
                if (index < 0) index = _alerts.Count;
                _alerts.Insert(index, entry);
                Alerts.Insert(index, message);
            });
            // Removal is queued on the dispatcher after the insertion. It looks the entry up by
            // value instead of keeping an index, because alerts inserted or removed meanwhile
            // shift the indices; an entry that is already gone is ignored.
            return Disposable.Create(() => _dispatcher.InvokeAsync(() =>
            {
                var index = _alerts.IndexOf(entry);
                if (index < 0) return;
                _alerts.RemoveAt(index);
                Alerts.RemoveAt(index);
            }));
        }

        public void ShowSnackbarMessage(SnackbarMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            _dispatcher.InvokeAsync(async () =>
            {
                // Runs on the dispatcher, so the increment does not race. Example: message A at 0
                // s takes version 1 and message B at 2 s takes version 2; when A's delay ends at 4
                // s the versions differ, and B stays until its own delay ends at 6 s.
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
            // The indicator is up before work starts. The work then continues off the dispatcher,
            // so EndProgress is dispatched too, in finally so that failing work still ends its
            // progress.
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
        private void BeginProgress(string message, bool indeterminate = true, double progress = 0)
        {
            _progressCount++;
            // A later begin replaces the message and values shown; EndProgress does not put back
            // earlier ones.
            ProgressMessage = message;
            IsProgressIndeterminate = indeterminate;
            ProgressValue = progress;
            // IsProgressVisible is computed from the counter, so its change is raised by hand.
            NotifyOfPropertyChange(nameof(IsProgressVisible));
        }

        private void EndProgress()
        {
            _progressCount--;
            NotifyOfPropertyChange(nameof(IsProgressVisible));
        }

        private void Enqueue(ActionLightboxViewModel lightbox, UserInputPriority priority)
        {
            if (CurrentLightbox == null)
            {
                CurrentLightbox = lightbox;
            }
            else
            {
                // After the waiting lightboxes of the same or a higher priority.
                var index = _waitingLightboxes.FindIndex(w => w.Key < priority);
                _waitingLightboxes.Insert(index < 0 ? _waitingLightboxes.Count : index, new KeyValuePair<UserInputPriority, ActionLightboxViewModel>(priority, lightbox));
            }
        }

        private void ShowNext()
        {
            if (_waitingLightboxes.Count > 0)
            {
                // The first waiting entry is the earliest queued one of the highest priority,
                // given the insertion order in Enqueue.
                CurrentLightbox = _waitingLightboxes[0].Value;
                _waitingLightboxes.RemoveAt(0);
            }
            else
            {
                CurrentLightbox = null;
            }

            ClearAutomationEventsHelper.ClearIfTesting();
        }
    

        /// <summary>
        /// Progress shown in the host's progress message from Show until dismissed or disposed.
        /// </summary>
        private sealed class ProgressUpdater : IProgressUpdater
        {
            private readonly DialogHostViewModel _host;
            /// <summary>
            /// Values are kept while hidden, so Show hands the latest ones to BeginProgress.
            /// </summary>
            private string _progressMessage;
            private bool _indeterminate = true;
            private double _progress;
            /// <summary>
            /// Keeps Show and Dismiss paired, so this updater adds at most one to the host's
            /// progress count; a second Show or Dismiss does nothing.
            /// </summary>
            private bool _isShown;

            public ProgressUpdater(DialogHostViewModel host)
            {
                _host = host;
            }

            public event EventHandler Cancelled;

            public bool Indeterminate
            {
                get => _indeterminate;
                set
                {
                    _indeterminate = value;
                    UpdateShown(host => host.IsProgressIndeterminate = value);
                }
            }

            public bool IsCancellable { get; set; }

            public bool IsCancelled { get; private set; }

            public double Progress
            {
                get => _progress;
                set
                {
                    _progress = value;
                    UpdateShown(host => host.ProgressValue = value);
                }
            }

            public string ProgressMessage
            {
                get => _progressMessage;
                set
                {
                    _progressMessage = value;
                    UpdateShown(host => host.ProgressMessage = value);
                }
            }

            public void Show()
            {
                if (_isShown) return;
                _isShown = true;
                // The lambda reads the fields when the dispatcher runs it, not when Show is
                // called.
                _dispatcher.InvokeAsync(() => _host.BeginProgress(_progressMessage, _indeterminate, _progress));
            }

            public void Dismiss()
            {
                if (!_isShown) return;
                _isShown = false;
                _dispatcher.InvokeAsync(_host.EndProgress);
            }

            public void Dispose() => Dismiss();

            private void UpdateShown(Action<DialogHostViewModel> update)
            {
                // While hidden, changes only update the fields; they reach the host on the next
                // Show.
                if (_isShown)
                {
                    _dispatcher.InvokeAsync(() => update(_host));
                }
            }
        }
    }
}
