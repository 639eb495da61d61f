/*
 * Holds an installer's outcome: an exit code, or an error message with exit code -1 when no
 * installer ran.
 */
namespace DriverManager
{
	public class InstallationResult
	{
		public InstallationResult(int exitCode)
			: this(null, exitCode)
		{
		}

		public InstallationResult(string error)
			: this(error, -1)
		{
		}

		public InstallationResult(string error, int exitCode)
		{
			Error = error;
			ExitCode = exitCode;
		}

		public string Error { get; }

		public int ExitCode { get; }

		/// <summary>
		/// Exit code 3010 also counts as success, and RebootRequired reports it.
		/// </summary>
		public bool Successful => ExitCode == 0 || RebootRequired;

		public bool Failed => !Successful;

		public bool RebootRequired => IsRebootCode(ExitCode);

		private bool IsRebootCode(int code)
		{
			return code == 3010;
		}
	}
}
