namespace EvsaLix.UI.Controllers
{
    /// <summary>
    /// The outcome of applying a licence key, with the message to show.
    /// </summary>
    public sealed class LicenseResult
    {
        private LicenseResult(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }

        public bool Successful { get; }

        public string Message { get; }

        public static LicenseResult Success(string message) => new LicenseResult(true, message);

        public static LicenseResult Failure(string message) => new LicenseResult(false, message);
    }
}
