using System;
using System.IO;
using System.Threading.Tasks;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Asks the user and tells the user things: file prompts, progress, error messages, and the
    /// main window's dialogs.
    /// </summary>
    public interface IUserInputProvider
    {
        IDialogHost MainDialogHost { get; }

        /// <summary>
        /// Asks for a file to save to; the callback gets the chosen path and is not called when the
        /// user cancels.
        /// </summary>
        Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings);

        /// <summary>
        /// Asks for a file to open; the callback gets the chosen path and is not called when the
        /// user cancels.
        /// </summary>
        Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings);

        /// <summary>
        /// Shows the message with a progress indicator until the work has ended.
        /// </summary>
        Task ShowIndeterminateProgressAsync(string message, Func<Task> work);

        /// <summary>
        /// Tells the user that a file could not be read or written, in words the user understands.
        /// </summary>
        Task ShowFriendlyIOErrorMessage(string message, IOException exception);
    }
}
