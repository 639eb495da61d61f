/*
 * Keeps a client-side view of logging state in step with a logger, a logger subscription and a
 * partition logger, and publishes mode, on/off state, configuration, enabled partitions and
 * progress through Rx subjects. The constructor registers a router on each of these objects and
 * calls EventRefresh on it straight away. The EnableLogging overloads all go through SetupLogging,
 * which detaches the logger router, writes the subscription mode and logger flags, then reattaches
 * and rereads the configuration. Progress for frame and time runs uses one BehaviorSubject guarded
 * by _progressLock, which is completed and replaced when a run ends, fails or changes mode. Losing
 * the data source connection stops logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
	/// <summary>
	/// Subjects and callback removals are registered with DisposableBase through AddDisposable or
	/// DisposeWith, so disposing the controller detaches every router it attached.
	/// </summary>
	public class LoggingController : DisposableBase, ILoggingController
	{
		private readonly Subject<LogConfiguration> _configurationChange;
		private readonly IDataSourceController _dataSourceController;
		private readonly Subject<bool> _isLoggingChange;
		private readonly ILogger _logger;
		private readonly ILoggerSubscription _loggerSubscription;
		private readonly ISupportServerChange _loggerChange;
		private readonly LoggerRouter _loggerRouter;
		/// <summary>
		/// Guards _progressSubject and every sequence that emits on or replaces it. Monitor locks
		/// are reentrant, so WhenLoggingErrors can call DisableLogging while already holding the
		/// lock.
		/// </summary>
		private readonly object _progressLock;
		private readonly Subject<LoggingMode> _modeChange;
		private readonly IPartitionLogger _partitionLogger;
		private readonly IPartitionsController _partitionsController;
		private readonly Subject<IObservable<float>> _progressNotifierChange;
		private readonly Subject<IReadOnlyList<IPartitionProxy>> _partitionsChange;
		private LogConfiguration _currentConfiguration;
		private bool _isLogging;
		private LoggingMode _mode;
		/// <summary>
		/// Null until SetupLogging or a frame or time subscription update creates it. Once created
		/// it is only ever replaced by ResetProgress, never set back to null.
		/// </summary>
		private BehaviorSubject<float> _progressSubject;

		public LoggingController(
			ILogger logger,
			ILoggerSubscription loggerSubscription,
			IPartitionLogger partitionLogger,
			IDataSourceController dataSourceController,
			IPartitionsController partitionsController)
		{
			_progressLock = new object();
			{
				_logger = logger ?? throw new ArgumentNullException(nameof(logger));
				_loggerSubscription = loggerSubscription ?? throw new ArgumentNullException(nameof(loggerSubscription));
				_partitionLogger = partitionLogger ?? throw new ArgumentNullException(nameof(partitionLogger));
				_dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
				_partitionsController = partitionsController ?? throw new ArgumentNullException(nameof(partitionsController));

				_modeChange = new Subject<LoggingMode>();
				AddDisposable(_modeChange);
				_configurationChange = new Subject<LogConfiguration>();
				AddDisposable(_configurationChange);
				_progressNotifierChange = new Subject<IObservable<float>>();
				AddDisposable(_progressNotifierChange);
				_isLoggingChange = new Subject<bool>();
				AddDisposable(_isLoggingChange);
				_partitionsChange = new Subject<IReadOnlyList<IPartitionProxy>>().DisposeWith(this);

				_loggerRouter = new LoggerRouter();
				_loggerRouter.LoggingChange += WhenLoggingChanges;
				_loggerRouter.LoggingErred += WhenLoggingErrors;
				_loggerRouter.LoggingNameChange += WhenLoggingNameChanges;
				_loggerChange = logger;
				if (_loggerChange != null)
				{
					_loggerChange.AddCallback(_loggerRouter);
					// The router is registered first and EventRefresh is then called with that
					// same router.
					_loggerChange.EventRefresh(_loggerRouter);

					AddDisposable(Disposable.Create(() =>
					{
						_loggerChange.RemoveCallback(_loggerRouter);
					}));
				}

				// The partition logger gets a callback only if it also implements
				// ISupportServerChange. Otherwise EnabledPartitions stays null, and SetupLogging
				// then turns on the Total partition.
				var partitionLoggerServer = partitionLogger as ISupportServerChange;
				var partitionLoggingCallback = new PartitionLoggingChangeRouter();
				partitionLoggingCallback.PartitionLoggingChange += WhenPartitionLoggingChanges;
				partitionLoggerServer?.AddCallback(partitionLoggingCallback);
				Disposable.Create(() =>
				{
					partitionLoggerServer?.RemoveCallback(partitionLoggingCallback);
				}).DisposeWith(this);
				partitionLoggerServer?.EventRefresh(partitionLoggingCallback);

				var subscriptionRouter = new LoggerSubscriptionRouter();
				subscriptionRouter.LogSubscriptionChange += WhenSubscriptionChanges;
				subscriptionRouter.LogSubscriptionUpdate += WhenSubscriptionUpdates;
				var subscriptionChange = loggerSubscription;
				if (subscriptionChange != null)
				{
					subscriptionChange.AddCallback(subscriptionRouter);
					subscriptionChange.EventRefresh(subscriptionRouter);

					AddDisposable(Disposable.Create(() =>
					{
						subscriptionChange.RemoveCallback(subscriptionRouter);
					}));
				}

				AddDisposable(
					dataSourceController.CurrentDataSourceStatusChange.Subscribe(s =>
					{
						lock (_progressLock)
						{
							// Losing the connection always stops logging; in frame and time modes
							// progress restarts because the run cannot be resumed.
							if (s != DataSourceStatus.CONNECTED)
							{
								IsLogging = false;
								// UpdateConfiguration runs first so that the Mode checked below
								// reflects the logger's current flags.
								UpdateConfiguration();
								if (Mode == LoggingMode.Frames || Mode == LoggingMode.Time)
								{
									ResetProgress();
								}
							}
							// Only continuous mode restarts on reconnect. Frame and time runs set
							// IsLogging again through WhenSubscriptionUpdates.
							if (s == DataSourceStatus.CONNECTED && Mode == LoggingMode.Continuous)
							{
								IsLogging = true;
							}
						}
					}));
			}
		}

		private void WhenPartitionLoggingChanges(object sender)
		{
			// Senders that are not an IPartitionLogger are ignored.
			if (!(sender is IPartitionLogger loggerSubscript))
			{
				return;
			}

			// Ids with no known partition are dropped. For example, ids a and b where only a is
			// known give a one-item list. An empty list is still stored and published.
			var x = loggerSubscript.LoggingPartitions.Select(p => _partitionsController.GetPartitionById(p)).Where(p => p != null)
				.ToList();
			EnabledPartitions = x;
			_partitionsChange.OnNext(x);
		}

		public LoggingMode Mode
		{
			get => _mode;
			private set
			{
				// The setter publishes only on a real change, so repeated UpdateConfiguration
				// calls do not re-emit the same mode.
				if (_mode == value)
				{
					return;
				}

				_mode = value;
				_modeChange.OnNext(value);
			}
		}

		public IObservable<LoggingMode> ModeChange => _modeChange;

		public bool IsLogging
		{
			get => _isLogging;
			private set
			{
				// Same change-only rule as Mode, which keeps IsLoggingChange free of repeated
				// values.
				if (_isLogging == value)
				{
					return;
				}

				_isLogging = value;
				_isLoggingChange.OnNext(value);
			}
		}

		public IObservable<bool> IsLoggingChange => _isLoggingChange;

		public IObservable<LogConfiguration> CurrentConfigurationChange => _configurationChange;

		public void DisableLogging()
		{
			// The logger router is detached so that the seven flag writes are not routed back into
			// this controller one at a time. The finally block reattaches it even if a write
			// throws. File names and the subscription mode are left as they are. With every flag
			// off, GetCurrentLoggingMode then reports Disabled.
			lock (_progressLock)
			{
				try
				{
					_loggerChange.RemoveCallback(_loggerRouter);

					_logger.Image2DLoggingOn = false;
					_logger.Image3DLoggingOn = false;
					_logger.BinaryLoggingOn = false;
					_logger.CursorLoggingOn = false;
					_logger.NonBinaryLoggingOn = false;
					_logger.ResultsLoggingOn = false;
					_logger.SummingLoggingOn = false;

					UpdateConfiguration();
					ResetProgress();
					IsLogging = false;
				}
				finally
				{
					_loggerChange.AddCallback(_loggerRouter);
				}
			}
		}

		public IReadOnlyList<IPartitionProxy> EnabledPartitions { get; private set; }

		public IObservable<IReadOnlyList<IPartitionProxy>> EnabledPartitionsChange => _partitionsChange;


		public void EnablePartition(string partitionName)
		{
			// EnabledPartitions is not changed here. It changes only when the partition logger
			// reports back through WhenPartitionLoggingChanges.
			_partitionLogger.LogPartition(_partitionsController.GetPartitionByName(partitionName).Id, true);
		}

		public void DisablePartition(string partitionName)
		{
			_partitionLogger.LogPartition(_partitionsController.GetPartitionByName(partitionName).Id, false);
		}

		public void EnableAllPartitions()
		{
			_partitionLogger.LogAllPartitions = true;
		}

		public void DisableAllPartitions()
		{
			_partitionLogger.LogAllPartitions = false;
		}

		public void EnableLogging(LogConfiguration configuration)
		{
			// Continuous logging returns nothing, although SetupLogging still creates the progress
			// subject if there is none.
			SetupLogging(configuration, ls => { ls.LogMode = LogSubscriptionModes.Continuous; });
		}

		public IObservable<float> ProgressNotifier
		{
			get
			{
				lock (_progressLock)
				{
					// Before any run, this returns a sequence that never emits or completes.
					// Because each reset swaps the subject, callers that want to follow later runs
					// must watch ProgressNotifierChange.
					return _progressSubject == null ? Observable.Never<float>() : (IObservable<float>)_progressSubject;
				}
			}
		}

		public IObservable<IObservable<float>> ProgressNotifierChange => _progressNotifierChange;

		public LogConfiguration CurrentConfiguration
		{
			get => _currentConfiguration;
			private set
			{
				_currentConfiguration = value;
				_configurationChange.OnNext(value);
			}
		}

		public IObservable<float> EnableLogging(int frameCount, LogConfiguration configuration)
		{
			// After this check the cast to uint cannot wrap.
			if (frameCount <= 0)
			{
				throw new InvalidOperationException("The frame count must be at least one.");
			}

			return SetupLogging(configuration, ls =>
			{
				ls.LogMode = LogSubscriptionModes.NumFrames;
				ls.NumFrames = (uint) frameCount;
			});
		}

		public IObservable<float> EnableLogging(TimeSpan time, LogConfiguration configuration)
		{
			// Whole seconds are kept when the value is cast below, so 90.7 seconds becomes 90.
			if (time.TotalSeconds <= 0)
			{
				throw new InvalidOperationException("The logging time must be at least one second.");
			}

			return SetupLogging(configuration, ls =>
			{
				ls.LogMode = LogSubscriptionModes.Time;
				ls.Time = (uint) time.TotalSeconds;
			});
		}

		public int FrameCount => (int) _loggerSubscription.NumFrames;

		public TimeSpan Time => TimeSpan.FromSeconds(_loggerSubscription.Time);


		/// <summary>
		/// Each of the seven log types copies its flag from the configuration. Enabled types all
		/// share the configuration's single file name, and disabled types get an empty name.
		/// </summary>
		private void ConfigureLogging(LogConfiguration logConfiguration)
		{
			_logger.BinaryLoggingOn = logConfiguration.EnableBinaryLogging;
			_logger.BinaryFileName = _logger.BinaryLoggingOn ? logConfiguration.FileName : string.Empty;

			_logger.CursorLoggingOn = logConfiguration.EnableCursorLogging;
			_logger.CursorFileName = _logger.CursorLoggingOn ? logConfiguration.FileName : string.Empty;

			_logger.Image2DLoggingOn = logConfiguration.Enable2DImageLogging;
			_logger.Image2DFileName = _logger.Image2DLoggingOn ? logConfiguration.FileName : string.Empty;

			_logger.Image3DLoggingOn = logConfiguration.Enable3DImageLogging;
			_logger.Image3DFileName = _logger.Image3DLoggingOn ? logConfiguration.FileName : string.Empty;

			_logger.NonBinaryLoggingOn = logConfiguration.EnableAsciiLogging;
			_logger.NonBinaryFileName = _logger.NonBinaryLoggingOn ? logConfiguration.FileName : string.Empty;

			_logger.ResultsLoggingOn = logConfiguration.EnableResultsLogging;
			_logger.ResultsFileName = _logger.ResultsLoggingOn ? logConfiguration.FileName : string.Empty;

			_logger.SummingLoggingOn = logConfiguration.EnableSummingLogging;
			_logger.SummingFileName = _logger.SummingLoggingOn ? logConfiguration.FileName : string.Empty;


			ConfigureOvewriteMode(logConfiguration.OverwriteMode);

			_loggerSubscription.StopRun = logConfiguration.StopSourceOnCompletion;
		}

		/// <summary>
		/// GetConfiguration reverses this mapping. Values not listed leave both logger flags
		/// unchanged.
		/// </summary>
		private void ConfigureOvewriteMode(OverwriteMode mode)
		{
			switch (mode)
			{
				case OverwriteMode.Append:
					_logger.Overwrite = false;
					_logger.ClearOverwrite = false;
					break;
				case OverwriteMode.OverwriteOnce:
					_logger.Overwrite = true;
					_logger.ClearOverwrite = true;
					break;
				case OverwriteMode.OverwriteAlways:
					_logger.Overwrite = true;
					_logger.ClearOverwrite = false;
					break;
			}
		}

		private LogConfiguration GetConfiguration()
		{
			var overwrite = OverwriteMode.Append;
			// ClearOverwrite is checked before Overwrite, so Overwrite and ClearOverwrite both
			// true reads back as OverwriteOnce.
			if (_logger.ClearOverwrite)
			{
				overwrite = OverwriteMode.OverwriteOnce;
			}
			else if (_logger.Overwrite)
			{
				overwrite = OverwriteMode.OverwriteAlways;
			}

			IList<LogType> logTypes = new List<LogType>();

			if (_logger.Image2DLoggingOn)
			{
				logTypes.Add(LogType.Image2D);
			}

			if (_logger.Image3DLoggingOn)
			{
				logTypes.Add(LogType.Image3D);
			}

			if (_logger.NonBinaryLoggingOn)
			{
				logTypes.Add(LogType.NonBinary);
			}

			if (_logger.BinaryLoggingOn)
			{
				logTypes.Add(LogType.Binary);
			}

			if (_logger.CursorLoggingOn)
			{
				logTypes.Add(LogType.Cursor);
			}

			if (_logger.ResultsLoggingOn)
			{
				logTypes.Add(LogType.Results);
			}

			if (_logger.SummingLoggingOn)
			{
				logTypes.Add(LogType.Summing);
			}

			// The name comes from the first enabled type with a non-null name, checked in a fixed
			// order: binary, cursor, 2D, 3D, non-binary, results, summing. This order differs from
			// the order of logTypes, and the result is empty when no type matches.
			var fileName = string.Empty;
			if (_logger.BinaryLoggingOn && _logger.BinaryFileName != null)
			{
				fileName = _logger.BinaryFileName;
			}
			else if (_logger.CursorLoggingOn && _logger.CursorFileName != null)
			{
				fileName = _logger.CursorFileName;
			}
			else if (_logger.Image2DLoggingOn && _logger.Image2DFileName != null)
			{
				fileName = _logger.Image2DFileName;
			}
			else if (_logger.Image3DLoggingOn && _logger.Image3DFileName != null)
			{
				fileName = _logger.Image3DFileName;
			}
			else if (_logger.NonBinaryLoggingOn && _logger.NonBinaryFileName != null)
			{
				fileName = _logger.NonBinaryFileName;
			}
			else if (_logger.ResultsLoggingOn && _logger.ResultsFileName != null)
			{
				fileName = _logger.ResultsFileName;
			}
			else if (_logger.SummingLoggingOn && _logger.SummingFileName != null)
			{
				fileName = _logger.SummingFileName;
			}

			var configuration = new LogConfiguration(
				fileName,
				overwrite,
				_loggerSubscription.StopRun,
				logTypes.ToArray());

			return configuration;
		}

		private LoggingMode GetCurrentLoggingMode()
		{
			var result = LoggingMode.Disabled;

			// Any subscription mode not listed leaves the result as Disabled.
			switch (_loggerSubscription.LogMode)
			{
				case LogSubscriptionModes.Continuous:
					result = LoggingMode.Continuous;
					break;
				case LogSubscriptionModes.NumFrames:
					result = LoggingMode.Frames;
					break;
				case LogSubscriptionModes.Time:
					result = LoggingMode.Time;
					break;
			}

			// When all seven flags are off, the mode is overridden to Disabled. For example, a
			// continuous subscription with nothing enabled reports Disabled.
			if (!_logger.BinaryLoggingOn && !_logger.CursorLoggingOn && !_logger.Image2DLoggingOn &&
			    !_logger.Image3DLoggingOn && !_logger.NonBinaryLoggingOn && !_logger.ResultsLoggingOn &&
			    !_logger.SummingLoggingOn)
			{
				result = LoggingMode.Disabled;
			}

			return result;
		}

		private void ResetProgress()
		{
			// Does nothing before the first subject exists. Otherwise current subscribers see 1.0
			// and then completion. A fresh subject starting at 0 is then announced through
			// ProgressNotifierChange.
			if (_progressSubject != null)
			{
				_progressSubject.OnNext(1.0f);
				_progressSubject.OnCompleted();

				_progressSubject = new BehaviorSubject<float>(0.0f);
				_progressNotifierChange.OnNext(_progressSubject);
			}
		}

		private IObservable<float> SetupLogging(LogConfiguration configuration, Action<ILoggerSubscription> subscriptionSetup)
		{
			lock (_progressLock)
			{
				try
				{
					_loggerChange.RemoveCallback(_loggerRouter);

					// Progress is reset only when the subscription mode actually changes. Two
					// frame runs in a row keep the same subject and its last value.
					var oldLogMode = _loggerSubscription.LogMode;
					subscriptionSetup(_loggerSubscription);
					if (oldLogMode != _loggerSubscription.LogMode)
					{
						ResetProgress();
					}

					// When no partition is enabled, the Total partition is turned on.
					if (EnabledPartitions == null || !EnabledPartitions.Any())
					{
						_partitionLogger.LogPartition(MasterFrameName.Total.ToString(), true);
					}

					ConfigureLogging(configuration);
					if (_progressSubject == null)
					{
						_progressSubject = new BehaviorSubject<float>(0.0f);
						_progressNotifierChange.OnNext(_progressSubject);
					}

					// The subject is read before the finally block runs. UpdateConfiguration does
					// not replace it, so callers get the live subject.
					return _progressSubject;
				}
				finally
				{
					// Reattaching and then rereading keeps CurrentConfiguration and Mode in line
					// with what was written, even if a step above threw.
					_loggerChange.AddCallback(_loggerRouter);
					UpdateConfiguration();
				}
			}
		}

		private void UpdateConfiguration()
		{
			CurrentConfiguration = GetConfiguration();
			Mode = GetCurrentLoggingMode();
		}

		private void WhenLoggingChanges(object sender)
		{
			UpdateConfiguration();
		}

		private void WhenLoggingErrors(object sender)
		{
			lock (_progressLock)
			{
				// With no progress subject there is no one to report to, so the error is only
				// acknowledged.
				if (_progressSubject == null)
				{
					_logger.AllowReceive();
					return;
				}

				try
				{
					if (_logger.Status == LogStatus.OverwriteFile)
					{
						var exception = new OverwriteException();
						// BehaviorSubject calls observers synchronously, so subscribers can set
						// Handled, StopDataSource and OverwriteMode on the exception before these
						// lines read them.
						_progressSubject.OnError(exception);

						if (!exception.Handled || exception.StopDataSource)
						{
							// IssueStop is set on a thread-pool task that is not awaited.
							// DisableLogging then clears the flags and replaces the errored
							// subject.
							Task.Run(() => _logger.IssueStop = true);
							DisableLogging();
						}
						else
						{
							// The subscriber's chosen overwrite mode is applied. ResetProgress
							// swaps out the now-terminated subject so that later progress has a
							// live sequence.
							ConfigureOvewriteMode(exception.OverwriteMode);
							ResetProgress();
							UpdateConfiguration();
						}
					}
					else
					{
						string message;
						// Known statuses get a specific message. Any other status gets the generic
						// one.
						switch (_logger.Status)
						{
							case LogStatus.NamingError:
								message = "A log filename is required when logging";
								break;
							case LogStatus.InvalidFilename:
								message = "The specified filename is invalid";
								break;
							case LogStatus.ReadOnly:
								message = "The log file is read only.";
								break;
							case LogStatus.BadFile:
								message = "One or more log files are corrupt.";
								break;
							case LogStatus.FileLocked:
								message = "The log file is in use.";
								break;
							case LogStatus.NoImage:
								message = "No image was available for logging.";
								break;
							default:
								message = "An error occurred while logging";
								break;
						}

						var exception = new LoggingException(message, _logger.Status);
						_progressSubject.OnError(exception);

						if (!exception.Handled || exception.StopDataSource)
						{
							Task.Run(() => _logger.IssueStop = true);
							DisableLogging();
						}
					}
				}
				catch
				{
					// Any exception from subscribers or from the handling above also stops the
					// source and disables logging.
					Task.Run(() => _logger.IssueStop = true);
					DisableLogging();
				}
				finally
				{
					// The logger is always acknowledged, whichever path ran.
					_logger.AllowReceive();
				}
			}
		}

		private void WhenLoggingNameChanges(object sender)
		{
			UpdateConfiguration();
		}

		private void WhenSubscriptionChanges(object sender)
		{
			UpdateConfiguration();
		}

		private void WhenSubscriptionUpdates(object sender)
		{
			lock (_progressLock)
			{
				if (_loggerSubscription.LogMode == LogSubscriptionModes.NumFrames ||
				    _loggerSubscription.LogMode == LogSubscriptionModes.Time)
				{
					// For example, NumFrames 200 with Remainder 50 gives 1 − 50/200 = 0.75 below.
					var maxValue = _loggerSubscription.LogMode == LogSubscriptionModes.NumFrames
						? _loggerSubscription.NumFrames
						: _loggerSubscription.Time;
					var remaining = _loggerSubscription.Remainder;

					if (_progressSubject == null)
					{
						_progressSubject = new BehaviorSubject<float>(0.0f);
						_progressNotifierChange.OnNext(_progressSubject);
					}

					// A remainder of zero finishes the run. ResetProgress emits 1.0, completes the
					// subject and installs a new one at 0.
					if (remaining == 0)
					{
						ResetProgress();
						IsLogging = false;

						return;
					}

					IsLogging = true;

					var value = 1.0f - remaining / (float)maxValue;
					_progressSubject.OnNext(value);
				}
				else
				{
					// Outside frame and time modes there is no progress to report. Logging counts
					// as on only while connected and in a mode other than Disabled.
					IsLogging = _dataSourceController.CurrentDataSourceStatus == DataSourceStatus.CONNECTED &&
					            Mode != LoggingMode.Disabled;
				}
			}
		}
	}
}
