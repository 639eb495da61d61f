/*
 * Opens a file named on the command line once the other startup runners have gone first.
 * StartAsync checks that the argument exists and sorts it by extension into a setup file or a data
 * file, logging a warning for anything else. It then hands the chosen path to LoadData on a pool
 * thread, which opens it through the file operation handler together with the setup tracker.
 * Progress is split into two parts, and each part is completed by disposing it, so startup
 * progress finishes even when nothing is loaded.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Diagnostics;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace BeamPeek.UI.Composition
{
	public class BeamPeekDataLoadingBackgroundRunner : IBackgroundRunner
	{
		private readonly IAppLogger _appLogger;
		private readonly ApplicationArguments _arguments;
		private readonly IFileTracker _setupTracker;
		private readonly IFileOperationHandler _bpDataPlaybackFileOperationHandler;
		private readonly EvsaLix.Application.IApplicationInfo _applicationInfo;

		public Sequence Sequence { get; } = BackgroundRunnerSequences.Last;

		public BeamPeekDataLoadingBackgroundRunner(IStateBroadcaster stateBroadcaster, IFileTracker setupTracker, ApplicationArguments arguments, IAppLogger appLogger, IFileOperationHandler bpDataPlaybackFileOperationHandler, EvsaLix.Application.IApplicationInfo applicationInfo)
		{
			_setupTracker = setupTracker ?? throw new ArgumentNullException(nameof(setupTracker));
			_arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
			_appLogger = appLogger ?? throw new ArgumentNullException(nameof(appLogger));
			_bpDataPlaybackFileOperationHandler = bpDataPlaybackFileOperationHandler ?? throw new ArgumentNullException(nameof(bpDataPlaybackFileOperationHandler));
			_applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
		}

		/// <summary>
		/// Compares without regard to case, so an extension of "ABC" matches a primary extension
		/// "abc"; the extension must arrive without its dot, and null means the file is neither a
		/// setup nor a data file.
		/// </summary>
		private PersistenceType? GetPersistenceType(string extension)
		{
			if (string.Equals(extension, _applicationInfo.SetupFileInfo.PrimaryExtension, StringComparison.OrdinalIgnoreCase))
				return PersistenceType.Setup;
			else if (string.Equals(extension, _applicationInfo.DataFileInfo.PrimaryExtension, StringComparison.OrdinalIgnoreCase))
				return PersistenceType.BPData;
			else
				return null;
		}

		public async Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
		{
			string incomingSetup = null;
			string incomingFile = null;
			var splitter = new ProgressSplitter(progressChangeHandler);
			var mainProgress = splitter.Split();
			var setupLoadProgress = splitter.Split();

			if (!string.IsNullOrEmpty(_arguments.File))
			{
				if (File.Exists(_arguments.File))
				{
					var extension = Path.GetExtension(_arguments.File);
					// Path.GetExtension keeps the leading dot, as in ".abc", but the primary
					// extensions are compared without it.
					extension = extension.Replace(@".", string.Empty);

					var persistenceType = GetPersistenceType(extension);

					// A null type, from an unrecognised extension, falls through to the default
					// warning.
					switch (persistenceType)
					{
						case PersistenceType.Setup:
							incomingSetup = _arguments.File;
							break;

						case PersistenceType.BPData:
							incomingFile = _arguments.File;
							break;

						default:
							_appLogger.Warning($@"The command line specified file ({_arguments.File}) does not have a matching extension and will not be loaded.");
							break;
					}
				}
				else
				{
					_appLogger.Warning($@"The command line specified file ({_arguments.File}) does not exist and will not be loaded.");
				}
			}

			using (mainProgress.Complete())
			{
				// The switch sets at most one of the two paths, so the coalesce picks whichever
				// was set, or null, which LoadData treats as nothing to open.
				await Task.WhenAll(new[]
				{
					Task.Run(() => LoadData(setupLoadProgress, incomingSetup ?? incomingFile), cancellationToken),
				}).ConfigureAwait(false);
			}
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// The progress part is completed even when the path is null, empty or no longer exists,
		/// and in those cases nothing is opened.
		/// </summary>
		private void LoadData(IProgressChangeHandler progressChangeHandler, string dataFile = null)
		{
			using (progressChangeHandler.Complete())
			{
				if (!string.IsNullOrEmpty(dataFile))
				{
					if (File.Exists(dataFile))
					{
						_bpDataPlaybackFileOperationHandler.Open(_setupTracker, dataFile);
					}
				}
			}
		}
	}
}
