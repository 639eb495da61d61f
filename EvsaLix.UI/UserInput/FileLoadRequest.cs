namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A request to open a file; <see cref="Prompt"/> asks the user how to open it.
    /// </summary>
    public class FileLoadRequest : FileRequest
    {
        public FileLoadRequest(string filePath)
            : this(filePath, false)
        {
        }

        public FileLoadRequest(string filePath, bool prompt)
            : base(filePath)
        {
            Prompt = prompt;
        }

        public bool Prompt { get; }
    }
}
