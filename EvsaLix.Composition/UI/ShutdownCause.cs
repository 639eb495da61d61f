namespace EvsaLix.UI
{
    public enum ShutdownCause
    {
        /// <summary>
        /// The user closed the shell.
        /// </summary>
        WindowClosed,

        /// <summary>
        /// The program closes to start again.
        /// </summary>
        Restart,

        /// <summary>
        /// Windows is signing the user out or shutting down.
        /// </summary>
        WindowsSignout,
    }
}
