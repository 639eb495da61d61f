namespace EvsaLix.Extensions
{
    /// <summary>
    /// How <see cref="IProcessExecutor"/> starts a process.
    /// </summary>
    public sealed class ProcessStartOptions
    {
        /// <summary>
        /// Start through the shell, so a document opens in the program its file type belongs to.
        /// </summary>
        public bool UseShellExecute { get; set; }

        /// <summary>
        /// Show the started process's window.
        /// </summary>
        public bool ShowWindow { get; set; }
    }
}
