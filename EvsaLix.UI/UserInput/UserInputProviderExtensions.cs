using System;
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
    }
}
