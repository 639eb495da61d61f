/*
 * Wraps one IPartition for the UI. Geometry, frame format, limiting format and callback
 * registration are forwarded straight to the wrapped partition. Name and active state come from
 * the owning IPartitionsController instead. The constructor narrows the controller's name-change
 * stream to this proxy and keeps Name in step with it, and maps the controller's active-partition
 * stream to a per-proxy flag. It also registers its own PartitionChangeRouter on the partition to
 * produce FormatChange, and Dispose unregisters that router.
 */
using System;
using System.Reactive.Linq;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public sealed class PartitionProxy : IPartitionProxy
    {
        private readonly IPartitionsController _partitionsController;
        private readonly PartitionChangeRouter _router;

        public PartitionProxy(IPartition partition, IPartitionsController partitionsController, string id, string name)
        {
            _partitionsController = partitionsController;
            Partition = partition;
            Id = id;
            Name = name;
            _partitionsController = partitionsController;
            // Owner is compared by reference, so only renames that the controller reports for this
            // exact proxy instance pass through.
            NameChange = _partitionsController.PartitionNameChange
                .Where(p => p.Owner == this)
                .Select(c => c.NewValue);
            // Name is changed only here, after the controller has re-keyed its name cache, so Name
            // follows the manager's name without the proxy polling for it.
            NameChange.Subscribe(n => Name = n);
            // Emits true when this proxy becomes the active partition and false when another proxy
            // or null does.
            ActiveChange = _partitionsController.ActivePartitionChange.Select(p => p == this);
            _router = new PartitionChangeRouter();
            // Router events for other partitions are dropped by reference comparison; the emitted
            // format is read from the partition when the event arrives, not carried by the event.
            FormatChange = _router.ObserveFormatChange().Where(p => p == Partition).Select(_ => Partition.LimitingFormat);
            // The router is registered before EventRefresh is called with it, so whatever
            // EventRefresh delivers reaches FormatChange subscribers.
            partition.AddCallback(_router);
            partition.EventRefresh(_router);
        }

        public IPartition Partition { get; }

        public string Name { get; private set; }

        public string Id { get; }

        public IObservable<string> NameChange { get; }

        public void Dispose()
        {
            Partition.RemoveCallback(_router);
        }

        public IObservable<bool> ActiveChange { get; }

        public IObservable<ILimitingFormat> FormatChange { get; }

        /// <summary>
        /// Reference comparison against the controller's cached active proxy, which changes only
        /// when the controller handles an active-partition event from the manager.
        /// </summary>
        public bool IsActive => _partitionsController.ActivePartition == this;

        public void Activate()
        {
            // When the proxy is not yet active, the request goes through the partition manager, so
            // IsActive turns true only once the controller has processed the resulting
            // active-partition event.
            if (!IsActive)
            {
                _partitionsController.ActivatePartition(this);
            }
        }

        public ILimitingFormat LimitingFormat => Partition.LimitingFormat;

        public bool AddCallback(IServerChange callback)
        {
            return Partition.AddCallback(callback);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return Partition.RemoveCallback(callback);
        }

        public void EventRefresh(IServerChange callback)
        {
            Partition.EventRefresh(callback);
        }

        public double Width { get => Partition.Width;
            set => Partition.Width = value; }
        public double Height { get => Partition.Height;
            set => Partition.Height = value; }
        public double OffsetX { get => Partition.OffsetX;
            set => Partition.OffsetX = value; }
        public double OffsetY { get => Partition.OffsetY;
            set => Partition.OffsetY = value; }

        public void SetFrameFormat(int width, int height)
        {
            Partition.SetFrameFormat(width, height);
        }

        public int MaxWidth => Partition.MaxWidth;

        public int MaxHeight => Partition.MaxHeight;
    }
}
