/*
 * Stands in for the shell's user input so view models can be tested without a UI. A single object
 * implements every interface and returns itself for each sub-host, so all output lands in the same
 * public lists, ready for assertions. An action lightbox is built by the caller's callback and
 * recorded. Any before-hook then runs, and an action is chosen by the scripted caption or else by
 * the default flag. The chosen action runs, and finally the closed callback is awaited. File
 * prompts call back only when FileToChoose is set. Progress shows nothing, and indeterminate work
 * runs directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.UI.Configuration.Tests;
using EvsaLix.UI;
using EvsaLix.UI.Templating;
using EvsaLix.UI.UserInput;

namespace BeamPeek.UI.Tests
{
    /// <summary>
    /// The user, as the view models meet them through the shell's user input: each lightbox is
    /// answered by the action the test chose for its caption (else its default action, else
    /// nothing), file prompts get the path the test set, and alerts, message boxes and snackbars
    /// are written down.
    /// </summary>
    internal sealed class ScriptedUser : IUserInputProvider, IDialogHost, ILightboxLauncher, IMessageBox, ISnackbar, IAlertBar
    {
        /// <summary>
        /// Keyed by lightbox caption, and a null caption is looked up as the empty string.
        /// </summary>
        private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
        /// <summary>
        /// A hook runs after the lightbox is built and recorded but before its action is chosen, so
        /// a test can change the state that the action will see.
        /// </summary>
        private readonly Dictionary<string, Action> _beforeAnswers = new Dictionary<string, Action>();

        public List<Lightbox> Lightboxes { get; } = new List<Lightbox>();

        public List<string> Alerts { get; } = new List<string>();

        public List<string> Messages { get; } = new List<string>();

        public List<string> Snackbars { get; } = new List<string>();

        /// <summary>
        /// The path the next save or open prompt answers with (null: the prompt is cancelled).
        /// </summary>
        public string FileToChoose { get; set; }

        /// <summary>
        /// The lightbox with this caption is answered with the action of this text.
        /// </summary>
        public void Answer(string caption, string actionText, Action before = null)
        {
            // Indexer assignment overwrites any earlier answer and hook for the same caption
            // instead of throwing. A null hook is stored as well, and the invoke guards against
            // it.
            _answers[caption] = actionText;
            _beforeAnswers[caption] = before;
        }

        /// <summary>
        /// Each sub-host is this same object, so every kind of output is collected in one place.
        /// </summary>
        public IDialogHost MainDialogHost => this;

        public IMessageBox MessageBox => this;

        public ISnackbar Snackbar => this;

        public IAlertBar AlertBar => this;

        public ILightboxLauncher LightboxLauncher => this;

        public IProgressUpdater NewProgressUpdater() => new SilentProgress();

        public async Task LaunchActionLightbox(Func<IActionLightbox, Task> build, Func<IActionLightbox, Task> closed = null, UserInputPriority priority = UserInputPriority.Normal)
        {
            var lightbox = new Lightbox();
            // The build callback runs first, so Caption and Actions are filled in before the
            // lookup.
            await build(lightbox).ConfigureAwait(false);
            Lightboxes.Add(lightbox);
            if (_beforeAnswers.TryGetValue(lightbox.Caption ?? string.Empty, out var before))
                before?.Invoke();
            // A scripted text that matches no action gives null, and there is no fallback to the
            // default. For example, Answer("Save?", "Keep") against the actions Yes and No leaves
            // the lightbox dismissed. If several actions share a text, the first one wins.
            var chosen = _answers.TryGetValue(lightbox.Caption ?? string.Empty, out var text)
                ? lightbox.Actions.FirstOrDefault(a => a.Text == text)
                : lightbox.Actions.FirstOrDefault(a => a.IsDefault);
            lightbox.IsDismissed = chosen == null;
            lightbox.Chosen = chosen?.Text;
            // Both the action delegate and the command may run. The command runs only when
            // CanExecute(null) returns true.
            chosen?.Action?.Invoke(lightbox);
            if (chosen?.Command?.CanExecute(null) == true)
                chosen.Command.Execute(null);
            // The closed callback is awaited only after the chosen action has run, so the test
            // sees the effects of both.
            if (closed != null)
                await closed(lightbox).ConfigureAwait(false);
        }

        public Task ShowAsync(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }

        public void Show(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None) => Messages.Add(message);

        /// <summary>
        /// A null message is recorded as a null entry.
        /// </summary>
        public void ShowSnackbarMessage(SnackbarMessage message) => Snackbars.Add(message?.ToString());

        public IDisposable ShowAlert(AlertMessage message, UserInputPriority priority = UserInputPriority.Normal)
        {
            Alerts.Add(message.Text);
            // Disposing the returned handle does nothing, so the alert stays in Alerts.
            return new Gone();
        }

        public Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings)
        {
            // A null path stands for a cancelled prompt, and the callback is never invoked.
            if (FileToChoose != null)
                fileSelected(FileToChoose);
            return Task.CompletedTask;
        }

        public Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings)
        {
            if (FileToChoose != null)
                fileSelected(FileToChoose);
            return Task.CompletedTask;
        }

        /// <summary>
        /// No progress is shown, and the caller receives the work's own task, including any fault
        /// it carries.
        /// </summary>
        public Task ShowIndeterminateProgressAsync(string message, Func<Task> work) => work();

        public Task ShowFriendlyIOErrorMessage(string message, IOException exception)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records what the build callback supplied. A view model is kept without its template.
        /// </summary>
        internal sealed class Lightbox : IActionLightbox
        {
            public List<LightboxAction> Actions { get; } = new List<LightboxAction>();

            public bool IsDismissed { get; set; }

            public string Caption { get; set; }

            public string Content { get; private set; }

            public object ContentViewModel { get; private set; }

            public string Chosen { get; set; }

            public void SetContent(string content) => Content = content;

            public void SetContent(object viewModel, UITemplate template) => ContentViewModel = viewModel;

            /// <summary>
            /// Any one of isDefault, primaryAction or isFocused makes the action a default. The
            /// dismiss, icon and close-button flags are ignored.
            /// </summary>
            public void AddAction(string text, Action<IActionLightbox> action = null, bool isDefault = false, bool dismissAction = false, IconDescriptor icon = null, bool addAsCloseButton = false, bool primaryAction = false, bool isFocused = false) =>
                Actions.Add(new LightboxAction { Text = text, Action = action, IsDefault = isDefault || primaryAction || isFocused });

            /// <summary>
            /// The action runs only if canExecute last gave true when it is chosen.
            /// </summary>
            public void AddAction(string text, Action<IActionLightbox> action, IObservable<bool> canExecute, bool isDefault = false, bool dismissAction = false)
            {
                // The flag changes only during Subscribe while the chosen action runs. It becomes
                // true only if canExecute pushes true synchronously at subscription. An observable
                // that pushes nothing leaves it false, and the action is skipped.
                var enabled = false;
                var added = new LightboxAction { Text = text, IsDefault = isDefault };
                added.Action = lb =>
                {
                    using (canExecute.Subscribe(e => enabled = e))
                    {
                        if (enabled)
                            action?.Invoke(lb);
                    }
                };
                Actions.Add(added);
            }

            /// <summary>
            /// The cancel flag is ignored. With no delegate attached, choosing this action only
            /// records Chosen.
            /// </summary>
            public void AddAction(string text, bool isCancelAction, bool isDefault = false) =>
                Actions.Add(new LightboxAction { Text = text, IsDefault = isDefault });

            /// <summary>
            /// Command actions are never default, so only a scripted answer can choose them.
            /// </summary>
            public void AddAction(string text, ICommand command) =>
                Actions.Add(new LightboxAction { Text = text, Command = command });
        }

        internal sealed class LightboxAction
        {
            public string Text { get; set; }

            public Action<IActionLightbox> Action { get; set; }

            public ICommand Command { get; set; }

            public bool IsDefault { get; set; }
        }

        /// <summary>
        /// Returned for alerts. Its disposal is a no-op.
        /// </summary>
        private sealed class Gone : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
