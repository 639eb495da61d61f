using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// The save dialog asks before overwriting a file.
    /// </summary>
    public class PromptToOverwriteConfigurer : IOverwriteConfigurer
    {
        public void Configure(SaveFileDialog dialog)
        {
            dialog.OverwritePrompt = true;
        }
    }
}
