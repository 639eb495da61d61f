/*
 * Stands in for a partition and combines the partition, limit and server-change contracts. It adds
 * a name, an id, an active state and a change stream for each. The wrapped partition is exposed
 * through Partition, and the proxy is disposable.
 */
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.UI.Client.Controllers
{

    public interface IPartitionProxy : IPartition, ILimit, Fenreria.TreePattern.Interfaces.ISupportServerChange, IDisposable
    {
        IPartition Partition { get; }

        string Name { get; }

        string Id { get; }

        IObservable<string> NameChange { get; }

        IObservable<bool> ActiveChange { get; }

        IObservable<ILimitingFormat> FormatChange { get; }

        bool IsActive { get; }

        void Activate();
    }

}
