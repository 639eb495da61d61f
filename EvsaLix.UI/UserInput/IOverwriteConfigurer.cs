using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Sets whether a save dialog asks before overwriting a file.
    /// </summary>
    public interface IOverwriteConfigurer
    {
        void Configure(SaveFileDialog dialog);
    }
}
