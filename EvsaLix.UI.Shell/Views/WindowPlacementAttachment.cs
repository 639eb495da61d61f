/*
 * Remembers where the shell window was. Attaching restores its last normal bounds and its
 * maximized state from the app settings, on the window's thread. Closing writes them back and
 * persists the settings. Bounds are restored only when all four values exist, both sizes are
 * positive and the rectangle meets the virtual screen.
 */
using System;
using System.Windows;
using EvsaLix.Configuration;
using EvsaLix.UI.Shell;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Restores the shell window's place, size and state from the app settings when attached,
    /// and stores them (and persists the settings) when the window closes. A place no longer on
    /// any screen is not restored.
    /// </summary>
    public class WindowPlacementAttachment : IWindowAttachment
    {
        /// <summary>
        /// Every value is kept under this one section, keyed by the name of the Window property it
        /// feeds.
        /// </summary>
        private static readonly SettingPath Path = SettingPath.Create("Shell", "WindowPlacement");
        private readonly IAppSettings _appSettings;

        public WindowPlacementAttachment(IAppSettings appSettings)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        public void AttachToWindow(IShell shell)
        {
            var window = (shell as RibbonShell)?.Window ?? throw new ArgumentException("The shell has no window.", nameof(shell));
            // Window properties may only be touched on the window's thread, and the Closed handler
            // is added only after the restore.
            window.Dispatcher.Invoke(() =>
            {
                Restore(window);
                window.Closed += (s, e) => Store(window);
            });
        }

        private void Restore(Window window)
        {
            // If any of the four values is missing, nothing is applied and the window keeps its
            // default placement.
            if (!_appSettings.TryGetValue(Path, nameof(Window.Left), out double left)
                || !_appSettings.TryGetValue(Path, nameof(Window.Top), out double top)
                || !_appSettings.TryGetValue(Path, nameof(Window.Width), out double width)
                || !_appSettings.TryGetValue(Path, nameof(Window.Height), out double height))
            {
                return;
            }

            var bounds = new Rect(left, top, width, height);
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            // For example, bounds at left 5000 on a virtual screen spanning 0 to 1920 wide miss it
            // entirely and are skipped, as is a width of 0.
            if (width <= 0 || height <= 0 || !screen.IntersectsWith(bounds)) return;

            // Without Manual, the startup location would override Left and Top.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
            window.Width = width;
            window.Height = height;
            if (_appSettings.TryGetValue(Path, nameof(Window.WindowState), out string state)
                && Enum.TryParse(state, out WindowState windowState) && windowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        private void Store(Window window)
        {
            // When the window is maximized or minimized, its own Left and Top are not its normal
            // place, so RestoreBounds supplies it instead.
            var bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            if (bounds.IsEmpty) return;
            _appSettings.SetValue(Path, nameof(Window.Left), bounds.Left);
            _appSettings.SetValue(Path, nameof(Window.Top), bounds.Top);
            _appSettings.SetValue(Path, nameof(Window.Width), bounds.Width);
            _appSettings.SetValue(Path, nameof(Window.Height), bounds.Height);
            // Minimized is stored as Normal, so the window never reopens minimized.
            _appSettings.SetValue(Path, nameof(Window.WindowState), window.WindowState == WindowState.Maximized ? WindowState.Maximized.ToString() : WindowState.Normal.ToString());
            _appSettings.Persist();
        }
    }
}
