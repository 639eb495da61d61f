/*
 * Wraps a partition proxy for display, exposing its name and active flag and raising change
 * notifications whenever the proxy reports a rename or an activation change.
 */
using EvsaLix.UI.ViewModels;
using System;
using Fenreria.UI.Client.Controllers;
using JetBrains.Annotations;
namespace Fenreria.UI.Client.ViewModels
{
    public class PartitionViewModel : ViewModelBase
    {
        public PartitionViewModel(IPartitionProxy partition)
        {
            Partition = partition ?? throw new ArgumentNullException(nameof(partition));
            AddDisposable(partition.NameChange.Subscribe(_ => NotifyOfPropertyChange(nameof(Name))));
            AddDisposable(partition.ActiveChange.Subscribe(_ => NotifyOfPropertyChange(nameof(IsSelected))));
        }

        public bool IsSelected
        {
            get => Partition.IsActive;
            set
            {
                // Only activation is forwarded; setting false leaves the partition as it is. The
                // notification that follows makes bindings reread IsActive, so an unchecked item
                // returns to the proxy's state.
                if (value)
                {
                    Partition.Activate();
                }
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public string Name => Partition.Name;

        protected internal IPartitionProxy Partition { get; }
    }
}
