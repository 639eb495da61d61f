namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// What a file operation handler's preparation decided: stop the operation, or go on with
    /// the path (null: the path asked for).
    /// </summary>
    public sealed class FileOperationHandlerPreparation
    {
        /// <summary>
        /// Go on with the path asked for.
        /// </summary>
        public static readonly FileOperationHandlerPreparation Continue = new FileOperationHandlerPreparation(false, null);

        public FileOperationHandlerPreparation(bool cancel, string path)
        {
            Cancel = cancel;
            Path = path;
        }

        public bool Cancel { get; }

        public string Path { get; }
    }
}
