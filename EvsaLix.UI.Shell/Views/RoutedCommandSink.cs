using System;
using System.Windows.Input;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Where a routed command goes in the shell: executing the routed command executes the target
    /// command (with the routed command's parameter), and it can execute when the target can.
    /// </summary>
    public class RoutedCommandSink
    {
        public RoutedCommandSink(RoutedCommand command, ICommand target)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
            Target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public RoutedCommand Command { get; }

        public ICommand Target { get; }
    }
}
