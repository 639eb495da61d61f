/*
 * Mirrors the partitions controller as an observable list of PartitionViewModel. It first copies
 * the partitions already held, then follows the added and removed notifications on the UI
 * scheduler, ignoring nulls. Each view model and both subscriptions are disposed with this one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.UI.ViewModels;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// A view model for each partition the controller holds (the active one selected): they
    /// follow the partitions added and removed.
    /// </summary>
    public class PartitionsViewModel : ViewModelBase
    {
        public PartitionsViewModel(IPartitionsController partitionsController)
        {
            if (partitionsController == null)
            {
                throw new ArgumentNullException(nameof(partitionsController));
            }

            // The existing partitions are copied before the subscriptions start. Any partition
            // that was already added is taken from this list, not from PartitionAdded.
            foreach (var partition in partitionsController.Partitions)
            {
                Partitions.Add(new PartitionViewModel(partition).DisposeWith(this));
            }

            // A new partition's view model goes at the end of the list, after the ones copied at
            // construction.
            partitionsController.PartitionAdded
                .Where(p => p != null)
                .ObserveOnUIScheduler()
                .Subscribe(p => Partitions.Add(new PartitionViewModel(p).DisposeWith(this)))
                .DisposeWith(this);
            partitionsController.PartitionRemoved
                .Where(p => p != null)
                .ObserveOnUIScheduler()
                .Subscribe(p =>
                {
                    // The match is by Name, not by reference, so every view model with that name
                    // is removed: with two named "A", both go. ToList is needed because removing
                    // items from an ObservableCollection while enumerating it throws.
                    foreach (var gone in Partitions.Where(vm => vm.Name == p.Name).ToList())
                    {
                        Partitions.Remove(gone);
                        // Each removed view model is disposed at once rather than waiting for this
                        // view model's disposal, although DisposeWith also tied it to this view
                        // model's lifetime.
                        gone.Dispose();
                    }
                })
                .DisposeWith(this);
        }

        public ObservableCollection<PartitionViewModel> Partitions { get; } = new ObservableCollection<PartitionViewModel>();
    }
}
