using System.Windows.Input;

namespace EvsaLix.UI
{
    /// <summary>
    /// The routed commands that open and save data files; the loaders tie them to view model
    /// commands through accelerators.
    /// </summary>
    public static class DataCommands
    {
        public static RoutedUICommand OpenData { get; } = new RoutedUICommand("Open", nameof(OpenData), typeof(DataCommands),
            new InputGestureCollection { new KeyGesture(Key.O, ModifierKeys.Control) });

        public static RoutedUICommand SaveData { get; } = new RoutedUICommand("Save", nameof(SaveData), typeof(DataCommands),
            new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control) });

        public static RoutedUICommand SaveDataAs { get; } = new RoutedUICommand("Save As", nameof(SaveDataAs), typeof(DataCommands));

        public static RoutedUICommand PlayBackFile { get; } = new RoutedUICommand("Play Back", nameof(PlayBackFile), typeof(DataCommands));
    }
}
