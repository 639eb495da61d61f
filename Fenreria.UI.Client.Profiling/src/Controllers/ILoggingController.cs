/*
 * Controls logging: its mode, active state, configuration and the partitions it includes. Logging
 * starts through one of three EnableLogging overloads and stops through DisableLogging. Partitions
 * are enabled or disabled by name or all at once.
 */
using EvsaLix.Extensions.ValueTypes;
using System;
using System.Collections.Generic;

namespace Fenreria.UI.Client.Controllers
{
    public interface ILoggingController
    {
        LoggingMode Mode { get; }

        IObservable<LoggingMode> ModeChange { get; }

        bool IsLogging { get; }

        IObservable<bool> IsLoggingChange { get; }

        IObservable<float> ProgressNotifier { get; }

        /// <summary>
        /// Emits each new progress stream in turn, so subscribers can move to the progress of the
        /// latest run.
        /// </summary>
        IObservable<IObservable<float>> ProgressNotifierChange { get; }

        LogConfiguration CurrentConfiguration { get; }
        IObservable<LogConfiguration> CurrentConfigurationChange { get; }

        int FrameCount { get; }

        TimeSpan Time { get; }

        void DisableLogging();

        IReadOnlyList<IPartitionProxy> EnabledPartitions { get; }

        IObservable<IReadOnlyList<IPartitionProxy>> EnabledPartitionsChange { get; }

        void EnablePartition(string partitionName);

        void DisablePartition(string partitionName);

        void EnableAllPartitions();

        void DisableAllPartitions();

        void EnableLogging(LogConfiguration configuration);

        /// <summary>
        /// The frame-count and time overloads return a float progress stream, while the
        /// configuration-only overload returns nothing.
        /// </summary>
        IObservable<float> EnableLogging(int frameCount, LogConfiguration configuration);

        IObservable<float> EnableLogging(TimeSpan time, LogConfiguration configuration);
    }
}
