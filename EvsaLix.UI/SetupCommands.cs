using System.Windows.Input;

namespace EvsaLix.UI
{
    /// <summary>
    /// The routed commands on setup files; the loaders tie them to view model commands through
    /// accelerators.
    /// </summary>
    public static class SetupCommands
    {
        public static RoutedUICommand SaveSetup { get; } = new RoutedUICommand("Save Setup", nameof(SaveSetup), typeof(SetupCommands));
    }
}
