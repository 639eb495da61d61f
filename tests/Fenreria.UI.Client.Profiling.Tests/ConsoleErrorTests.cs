/*
 * Feeds errors to a ConsoleExceptionHandler and records what it shows to the user. The constructor
 * installs MonoTexts, so the SPResource texts used both by the handler and by the expected values
 * can be read. RecordingUser implements the user-input, dialog-host, message-box and
 * lightbox-launcher interfaces itself. It keeps each message in order, releases a semaphore once
 * per message, and in a lightbox immediately picks the first action. Expected messages are
 * composed from the same resource strings, so the tests check which text is chosen, not its
 * wording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.Application;
using EvsaLix.UI;
using EvsaLix.UI.Templating;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.UI.Client.Controllers;
using Xunit;

namespace Fenreria.UI.Client.Profiling.Tests
{
    /// <summary>
    /// Connection and console-service errors are shown to the user as the handler chooses.
    /// </summary>
    public class ConsoleErrorTests
    {
        public ConsoleErrorTests()
        {
            // Runs for every test instance. MonoTexts.Use replaces the resource manager only when
            // it is not already installed.
            MonoTexts.Use();
        }

        /// <summary>
        /// A camera held by another application names it; a data server that cannot find its
        /// product is shown as the service not installed; any other error shows its own message
        /// after the generic text.
        /// </summary>
        [Fact]
        public void Connection_errors_are_shown_with_their_message()
        {
            var user = new RecordingUser();
            var handler = new ConsoleExceptionHandler();

            // The three errors are handled in this order, and the assertion below compares the
            // recorded messages in the same order.
            handler.HandleError(new CameraInUseException("in use", ApplicationTypes.BeamMic), user);
            handler.HandleError(new InvalidDataSourceException("Unable to find VERSION 5 of the data server"), user);
            handler.HandleError(new TimeoutException("no answer"), user);

            // Compares message, caption and icon tuple by tuple, so a wrong caption or icon fails
            // as well as a wrong text.
            Assert.Equal(new[]
            {
                (string.Format(SPResource.DataSourceInUseMessageFormat, SPResource.BeamMic), SPResource.ConnectionError, MessageBoxIcon.Error),
                (SPResource.ServiceNotInstalledErrorMessage, SPResource.ServiceUnavailable, MessageBoxIcon.Error),
                (SPResource.UnknownConnectErrorFormat + " no answer", SPResource.ConnectionError, MessageBoxIcon.Error),
            }, user.Messages);
            // Also checks that the format placeholder was filled with the application type's text.
            Assert.Contains("BeamMic", user.Messages[0].Message);
        }

        /// <summary>
        /// A console service that does not run is offered to be enabled; enabling it where it is
        /// not installed tells so and does not retry the connection.
        /// </summary>
        [Fact]
        public void A_stopped_console_service_is_offered_to_be_enabled()
        {
            var user = new RecordingUser();
            var retried = false;

            // The retry callback only sets a flag. The lightbox's first action, Enable, is picked
            // at once by RecordingUser.
            new ConsoleExceptionHandler().HandleError(new ConsoleServiceNotRunningException("not running"), user, () => retried = true);

            // Waits for the first message. It can come after HandleError returns, once enabling
            // the service has failed.
            Assert.True(user.Shown.Wait(TimeSpan.FromSeconds(10)), "no message after enabling");
            Assert.Equal(SPResource.ServiceUnavailable, user.Lightbox.Caption);
            Assert.Equal(SPResource.ConsoleServiceNotRunningPrompt, user.Lightbox.Content);
            Assert.Equal(new[] { SPResource.Enable, SPResource.Cancel }, user.Lightbox.Actions);
            // Single also proves that exactly one message was shown.
            Assert.Equal((SPResource.ServiceNotInstalledErrorMessage, SPResource.ServiceUnavailable, MessageBoxIcon.Error), user.Messages.Single());
            Assert.False(retried);
        }

        /// <summary>
        /// A user who reads every message and, in a lightbox, picks its first action.
        /// </summary>
        private sealed class RecordingUser : IUserInputProvider, IDialogHost, IMessageBox, ILightboxLauncher
        {
            /// <summary>
            /// Show locks the list before adding, because messages may come from threads other than
            /// the test's.
            /// </summary>
            public List<(string Message, string Caption, MessageBoxIcon Icon)> Messages { get; } = new List<(string, string, MessageBoxIcon)>();

            /// <summary>
            /// Starts at zero and gains one count per message shown, so each Wait consumes one
            /// message.
            /// </summary>
            public SemaphoreSlim Shown { get; } = new SemaphoreSlim(0);

            public Lightbox Lightbox { get; } = new Lightbox();

            public IDialogHost MainDialogHost => this;

            public IMessageBox MessageBox => this;

            /// <summary>
            /// The snackbar, alert bar and progress updater are null; the tests only go through the
            /// message box and the lightbox.
            /// </summary>
            public ISnackbar Snackbar => null;

            public IAlertBar AlertBar => null;

            public ILightboxLauncher LightboxLauncher => this;

            public IProgressUpdater NewProgressUpdater() => null;

            /// <summary>
            /// Records through Show and returns an already completed task, so awaiting callers
            /// continue at once.
            /// </summary>
            public Task ShowAsync(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None)
            {
                Show(message, caption, choices, icon);
                return Task.CompletedTask;
            }

            public void Show(string message, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None)
            {
                lock (Messages)
                    Messages.Add((message, caption, icon));
                Shown.Release();
            }

            /// <summary>
            /// The caller's build step fills in the caption, content and actions. The first action
            /// is then picked without any user, and the closed callback runs last.
            /// </summary>
            public async Task LaunchActionLightbox(Func<IActionLightbox, Task> build, Func<IActionLightbox, Task> closed = null, UserInputPriority priority = UserInputPriority.Normal)
            {
                await build(Lightbox);
                Lightbox.PickFirst();
                if (closed != null)
                    await closed(Lightbox);
            }

            /// <summary>
            /// Both file prompts throw, so a handler that asks for a file fails the test.
            /// </summary>
            public Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings) => throw new InvalidOperationException();

            public Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings) => throw new InvalidOperationException();

            /// <summary>
            /// Runs the work directly, with no progress display.
            /// </summary>
            public Task ShowIndeterminateProgressAsync(string message, Func<Task> work) => work();

            public Task ShowFriendlyIOErrorMessage(string message, IOException exception) => Task.CompletedTask;
        }

        private sealed class Lightbox : IActionLightbox
        {
            /// <summary>
            /// Parallel to Actions: the delegate at each index belongs to the action text at the
            /// same index.
            /// </summary>
            private readonly List<Action<IActionLightbox>> _actions = new List<Action<IActionLightbox>>();

            public bool IsDismissed { get; private set; }

            public string Caption { get; set; }

            public string Content { get; private set; }

            public List<string> Actions { get; } = new List<string>();

            public void SetContent(string content) => Content = content;

            public void SetContent(object viewModel, UITemplate template) => throw new NotSupportedException();

            /// <summary>
            /// Only the text and the delegate are kept; the default, dismiss, icon and focus
            /// options are ignored.
            /// </summary>
            public void AddAction(string text, Action<IActionLightbox> action = null, bool isDefault = false, bool dismissAction = false, IconDescriptor icon = null, bool addAsCloseButton = false, bool primaryAction = false, bool isFocused = false)
            {
                Actions.Add(text);
                _actions.Add(action);
            }

            public void AddAction(string text, Action<IActionLightbox> action, IObservable<bool> canExecute, bool isDefault = false, bool dismissAction = false) => AddAction(text, action, isDefault, dismissAction);

            /// <summary>
            /// A cancel action is stored with no delegate.
            /// </summary>
            public void AddAction(string text, bool isCancelAction, bool isDefault = false) => AddAction(text, null, isDefault, isCancelAction);

            public void AddAction(string text, ICommand command) => throw new NotSupportedException();

            public void PickFirst()
            {
                // A first action with no delegate only dismisses the lightbox. A lightbox with no
                // actions at all makes this index throw.
                _actions[0]?.Invoke(this);
                IsDismissed = true;
            }
        }
    }
}
