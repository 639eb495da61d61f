using System;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.UI.UserInput
{
    public static class UserInputProviderExtensions
    {
        /// <summary>
        /// Asks for a file to save to and blocks until the user has chosen; fileSelected runs
        /// only when a file was chosen. Call it off the UI thread: the dialog runs on that thread.
        /// </summary>
        public static void PromptToSaveFile(this IUserInputProvider provider, Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings)
        {
            AsyncHelper.RunSync(() => provider.PromptToSaveFileAsync(fileSelected, configurer, overwriteConfigurer, settings));
        }

        /// <summary>
        /// Asks for a file to open; the task ends when fileSelected, run only when a file was
        /// chosen, has ended.
        /// </summary>
        public static async Task PromptToOpenFileAsync(this IUserInputProvider provider, Func<string, Task> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings)
        {
            if (fileSelected == null) throw new ArgumentNullException(nameof(fileSelected));
            string chosen = null;
            await provider.PromptToOpenFileAsync(path => chosen = path, configurer, settings).ConfigureAwait(false);
            if (chosen != null)
            {
                await fileSelected(chosen).ConfigureAwait(false);
            }
        }
    }
}
