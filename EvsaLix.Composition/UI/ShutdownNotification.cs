namespace EvsaLix.UI
{
    /// <summary>
    /// Why the program is to close, and the command line it was started with.
    /// </summary>
    public sealed class ShutdownNotification
    {
        public ShutdownNotification(ApplicationArguments arguments, ShutdownCause cause)
        {
            Arguments = arguments;
            Cause = cause;
        }

        public ApplicationArguments Arguments { get; }

        public ShutdownCause Cause { get; }
    }
}
