using System.Windows;
using System.Windows.Threading;

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// The dispatcher of the shell's UI thread (of the thread asking, before the shell's
    /// application exists).
    /// </summary>
    internal static class ShellDispatcher
    {
        public static Dispatcher Current => System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }
}
