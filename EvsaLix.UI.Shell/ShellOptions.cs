using System.Windows;

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// Options of the shell window.
    /// </summary>
    public class ShellOptions
    {
        /// <summary>
        /// The smallest size the window can be reduced to; empty for no limit.
        /// </summary>
        public Size MinWindowSize { get; set; } = Size.Empty;
    }
}
