/*
 * Serves the shell's prompts. File dialogs are created, configured and shown on the shell
 * dispatcher, and the chosen path is handed to the caller's callback afterwards. Progress and I/O
 * error messages are passed on to the DialogHostViewModel given at construction. ShowFileDialog
 * reads the last folder for the settings' path before showing the dialog and pushes the chosen
 * file's folder after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.UI.UserInput;
using Microsoft.Win32;

namespace EvsaLix.UI.Shell.UserInput
{
    /// <summary>
    /// The user input of the shell: its dialog host, progress shown in it, and the Windows file
    /// dialogs (owned by the shell window, starting in the folder last chosen with the same
    /// settings).
    /// </summary>
    public class ShellUserInputProvider : IUserInputProvider
    {
        private const string LastFolderKey = "LastFolder";
        private readonly DialogHostViewModel _dialogHost;

        public ShellUserInputProvider(DialogHostViewModel dialogHost)
        {
            _dialogHost = dialogHost ?? throw new ArgumentNullException(nameof(dialogHost));
        }

        public IDialogHost MainDialogHost => _dialogHost;

        public async Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings)
        {
            if (fileSelected == null) throw new ArgumentNullException(nameof(fileSelected));
            var filePath = await ShellDispatcher.Current.InvokeAsync(() =>
            {
                var dialog = new SaveFileDialog();
                configurer?.Configure(dialog);
                overwriteConfigurer?.Configure(dialog);
                if (settings is TimeStampPrefixFileBrowserSettings prefixSettings)
                {
                    // The settings' name is applied after the configurers, so it replaces any file
                    // name they set. The stamp is the current local time: the prefix, then eight
                    // date digits, an underscore and six time digits.
                    dialog.FileName = prefixSettings.Prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                }
                else if (settings is SimplePrefixFileBrowserSettings simplePrefixSettings)
                {
                    dialog.FileName = simplePrefixSettings.Prefix;
                }

                return ShowFileDialog(dialog, settings);
            });
            // A cancelled dialog gives null, and then fileSelected is not called.
            if (filePath != null)
            {
                fileSelected(filePath);
            }
        }

        public async Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings)
        {
            if (fileSelected == null) throw new ArgumentNullException(nameof(fileSelected));
            var filePath = await ShellDispatcher.Current.InvokeAsync(() =>
            {
                var dialog = new OpenFileDialog();
                configurer?.Configure(dialog);
                return ShowFileDialog(dialog, settings);
            });
            if (filePath != null)
            {
                fileSelected(filePath);
            }
        }

        public Task ShowIndeterminateProgressAsync(string message, Func<Task> work)
        {
            return _dialogHost.ShowProgressAsync(message, work);
        }

        public Task ShowFriendlyIOErrorMessage(string message, IOException exception)
        {
            // The returned task ends when the user closes the message lightbox.
            return _dialogHost.ShowAsync(FriendlyMessage(message, exception), null, MessageBoxChoices.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the dialog over the shell window; the chosen path, or null when cancelled. The
        /// folder of the chosen file is remembered under the settings' path.
        /// </summary>
        private static string ShowFileDialog(FileDialog dialog, IFileBrowserSettings settings)
        {
            var chosenFolder = new Subject<string>();
            // Without settings there is no state, no remembered folder and nothing pushed to be
            // kept.
            using (var state = settings?.AppSettings.Subscribe(settings.Path))
            {
                string lastFolder = null;
                // lastFolder stays null unless the callback sets it before the check below; an
                // empty or no longer existing folder is not used.
                state?.Subscribe(LastFolderKey, chosenFolder, f => lastFolder = f, null);
                if (!string.IsNullOrEmpty(lastFolder) && Directory.Exists(lastFolder))
                {
                    dialog.InitialDirectory = lastFolder;
                }

                // The owner is the application's active window, or else its main window; with
                // neither, the dialog is shown without an owner.
                var owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current?.MainWindow;
                var chosen = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                // ShowDialog returns null or false when the dialog is closed without a choice.
                if (chosen != true) return null;
                // Pushed through the subject given to state's Subscribe while state is not yet
                // disposed.
                chosenFolder.OnNext(Path.GetDirectoryName(dialog.FileName));
                return dialog.FileName;
            }
        }

        private static string FriendlyMessage(string message, IOException exception)
        {
            string reason;
            // Example: a FileNotFoundException gives the message, a blank line and the not-found
            // reason; a null exception gives the message alone; an IOException of any other type
            // gets the general reason.
            switch (exception)
            {
                case FileNotFoundException _:
                case DirectoryNotFoundException _:
                    reason = "The file or its folder could not be found.";
                    break;
                case PathTooLongException _:
                    reason = "The file's path is too long.";
                    break;
                case null:
                    reason = null;
                    break;
                default:
                    reason = "The file may be open in another program, or the disk may be full or read-only.";
                    break;
            }

            return reason == null ? message : message + Environment.NewLine + Environment.NewLine + reason;
        }
    }
}
