using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// The save dialog overwrites a file without asking.
    /// </summary>
    public class NoPromptToOverwriteConfigurer : IOverwriteConfigurer
    {
        public void Configure(SaveFileDialog dialog)
        {
            dialog.OverwritePrompt = false;
        }
    }
}
