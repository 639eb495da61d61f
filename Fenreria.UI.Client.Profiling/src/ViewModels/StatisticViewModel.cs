/*
 * Holds one named statistic that can be toggled on and off. The constructor validates the name and
 * builds a command that flips IsEnabled on a thread-pool task; equality and hashing depend only on
 * Name.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace Fenreria.UI.Client.ViewModels
{
    public class StatisticViewModel : ViewModelBase
    {
        private string _displayName;
        private bool _isEnabled;
        private string _name;

        public StatisticViewModel(string name) : this(name, name)
        {
        }

        public StatisticViewModel(string name, string displayName)
        {
            // Whitespace-only names are rejected too, not just null or empty ones.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            // Only a null or empty display name falls back to the name, so a whitespace display
            // name such as " " is kept.
            DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName;

            // The bool command parameter is ignored; each execution inverts whatever IsEnabled
            // currently holds.
            ToggleEnabledCommand = ReactiveCommand.CreateFromTask<bool>(
                    async _ =>
                        await Task.Run(
                            () => IsEnabled = !IsEnabled
                        ))
                .DisposeWith(this);
        }

        public ICommand ToggleEnabledCommand { get; }

        public string DisplayName
        {
            get => _displayName;
            set => UpdateProperty(ref _displayName, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => UpdateProperty(ref _isEnabled, value);
        }

        public string Name
        {
            get => _name;
            // The private setter keeps Name fixed after construction, which keeps the hash code
            // stable.
            private set => UpdateProperty(ref _name, value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((StatisticViewModel) obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals, which compares only the name, so equal instances get equal hashes.
            return Name?.GetHashCode() ?? 0;
        }

        protected bool Equals(StatisticViewModel other)
        {
            return string.Equals(_name, other._name);
        }
    }
}
