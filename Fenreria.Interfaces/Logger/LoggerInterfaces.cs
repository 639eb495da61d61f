namespace Fenreria.Interfaces.Logger
{
    /// <summary>
    /// Keys of the logger: its trunk on the application trunk (ILoggerTrunk), and on that trunk the
    /// logger, its subscription and its partitions.
    /// </summary>
    public enum LoggerInterfaces
    {
        /// <summary>The logger's trunk, on the application trunk.</summary>
        ILoggerTrunk,
        /// <summary>The logger (ILogger).</summary>
        LoggerTrunk,
        /// <summary>When and how long the logger logs (ILoggerSubscription).</summary>
        IPipeLoggerSubscriptionTrunkLabel,
        /// <summary>The partitions whose results are logged (IPartitionLogger).</summary>
        IPartitionLoggerTrunkLabel,
    }
}
