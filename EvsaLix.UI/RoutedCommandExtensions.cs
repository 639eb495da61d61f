using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvsaLix.UI
{
    public static class RoutedCommandExtensions
    {
        /// <summary>
        /// Executes the routed command on the main window (where the shell binds its commands),
        /// on the UI thread, when it can execute there; false when it could not.
        /// </summary>
        public static bool InvokeExecute(this RoutedCommand command, object parameter)
        {
            var application = System.Windows.Application.Current;
            if (application == null) return false;
            if (!application.Dispatcher.CheckAccess())
            {
                return application.Dispatcher.Invoke(() => InvokeExecute(command, parameter));
            }

            var target = application.MainWindow;
            if (target == null || !command.CanExecute(parameter, target)) return false;
            command.Execute(parameter, target);
            return true;
        }

        /// <summary>
        /// Executes the routed command like InvokeExecute without blocking the caller; the task ends
        /// once the command has been executed.
        /// </summary>
        public static Task<bool> InvokeExecuteAsync(this RoutedCommand command, object parameter)
        {
            var application = System.Windows.Application.Current;
            if (application == null) return Task.FromResult(false);
            return application.Dispatcher.InvokeAsync(() => InvokeExecute(command, parameter)).Task;
        }
    }
}
