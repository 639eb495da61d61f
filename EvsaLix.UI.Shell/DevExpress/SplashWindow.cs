/*
 * Builds, entirely in code, a borderless, fixed-size, always-on-top window centred on screen that
 * shows a name, a starting message and an indeterminate progress bar, with no taskbar entry.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaLix.UI.Shell.DevExpress
{
    /// <summary>
    /// The splash screen shown while the shell starts: the program's name over a running
    /// progress bar.
    /// </summary>
    public class SplashWindow : Window
    {
        public SplashWindow(string name)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Topmost = true;
            Width = 420;
            Height = 220;
            // Resource references instead of fixed brushes, so the colours follow whatever
            // ShellTheme.Apply later puts under these keys in the application resources.
            SetResourceReference(BackgroundProperty, ShellTheme.BackgroundBrushKey);
            SetResourceReference(ForegroundProperty, ShellTheme.ForegroundBrushKey);
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(32) };
            panel.Children.Add(new TextBlock { Text = name, FontSize = 28, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = "Starting…", Margin = new Thickness(0, 16, 0, 8), HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6 });
            Content = panel;
        }
    }
}
