namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Whether the console service is installed (and where) and whether it runs.
    /// </summary>
    public class ConsoleServiceStatus
    {
        public ConsoleServiceStatus(string servicePath, bool isServiceRunning)
        {
            ServicePath = servicePath;
            IsServiceRunning = isServiceRunning;
        }

        /// <summary>
        /// The service program, null when it is not installed.
        /// </summary>
        public string ServicePath { get; }

        public bool IsServiceInstalled => ServicePath != null;

        public bool IsServiceRunning { get; }
    }
}
