using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Logger
{
    /// <summary>
    /// Logs the computed frames of a running data source to files, each kind of log to its own
    /// file named after its file name. A run of logging starts when the data source starts or the
    /// logs are set anew; Overwrite then starts the files anew (ClearOverwrite: for this run only),
    /// else the run is appended. A failure sets Status, tells ILoggerChange.LoggingErred and stops
    /// logging until AllowReceive.
    /// </summary>
    public interface ILogger : ISupportServerChange
    {
        bool BinaryLoggingOn { get; set; }

        string BinaryFileName { get; set; }

        bool CursorLoggingOn { get; set; }

        string CursorFileName { get; set; }

        bool Image2DLoggingOn { get; set; }

        string Image2DFileName { get; set; }

        bool Image3DLoggingOn { get; set; }

        string Image3DFileName { get; set; }

        bool NonBinaryLoggingOn { get; set; }

        string NonBinaryFileName { get; set; }

        bool ResultsLoggingOn { get; set; }

        string ResultsFileName { get; set; }

        bool SummingLoggingOn { get; set; }

        string SummingFileName { get; set; }

        bool Overwrite { get; set; }

        bool ClearOverwrite { get; set; }

        LogStatus Status { get; }

        /// <summary>
        /// Setting it stops the data source and the run.
        /// </summary>
        bool IssueStop { get; set; }

        /// <summary>
        /// Acknowledges a failure: logging goes on.
        /// </summary>
        void AllowReceive();
    }

    /// <summary>
    /// Told when a log of the logger (the sender) is switched or its overwrite rule changes, when
    /// it fails, and when a file name changes.
    /// </summary>
    public interface ILoggerChange : IServerChange
    {
        void LoggingChanged(object sender);

        void LoggingErred(object sender);

        void LoggingNameChanged(object sender);
    }

    /// <summary>
    /// How long a logging run lasts, and what is left of it.
    /// </summary>
    public interface ILoggerSubscription : ISupportServerChange
    {
        LogSubscriptionModes LogMode { get; set; }

        uint NumFrames { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        uint Time { get; set; }

        /// <summary>
        /// The frames or seconds left of the run; 0 once it is done.
        /// </summary>
        uint Remainder { get; }

        /// <summary>
        /// Whether the data source stops when a run is done.
        /// </summary>
        bool StopRun { get; set; }
    }

    /// <summary>
    /// Told when a setting of the subscription (the sender) changes, and after each frame logged.
    /// </summary>
    public interface ILoggerSubscriptionChange : IServerChange
    {
        void LogSubscriptionChanged(object sender);

        void LogSubscriptionUpdated(object sender);
    }

    /// <summary>
    /// The partitions (by id) whose results are logged.
    /// </summary>
    public interface IPartitionLogger
    {
        void LogPartition(string partitionId, bool log);

        bool LogAllPartitions { get; set; }

        IEnumerable<string> LoggingPartitions { get; }
    }

    /// <summary>
    /// Told when the logged partitions of the partition logger (the sender) change.
    /// </summary>
    public interface IPartitionLoggingChange : IServerChange
    {
        void PartitionLoggingChanged(object sender);
    }
}
