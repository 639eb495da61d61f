using System;
using System.Windows;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// The shell window as the parts see it: its title is the program's name, after the caption
    /// when there is one.
    /// </summary>
    public class RibbonShell : IShell
    {
        private readonly WindowViewModel _windowViewModel;
        private readonly string _name;

        public RibbonShell(WindowViewModel windowViewModel, ShellName name)
        {
            _windowViewModel = windowViewModel ?? throw new ArgumentNullException(nameof(windowViewModel));
            _name = name?.Value;
            _windowViewModel.Title = _name;
        }

        /// <summary>
        /// The window, once the shell runner has built it.
        /// </summary>
        internal Window Window { get; set; }

        public void SetCaption(string caption)
        {
            _windowViewModel.Title = string.IsNullOrEmpty(caption) ? _name : $"{caption} - {_name}";
        }

        public bool TryPerformOnDataContext<T>(Action<T> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var window = Window;
            if (window == null) return false;
            return window.Dispatcher.Invoke(() =>
            {
                if (!(window.DataContext is T dataContext)) return false;
                action(dataContext);
                return true;
            });
        }
    }

    /// <summary>
    /// The program's name the shell shows.
    /// </summary>
    public sealed class ShellName
    {
        public ShellName(string value) => Value = value;

        public string Value { get; }
    }
}
