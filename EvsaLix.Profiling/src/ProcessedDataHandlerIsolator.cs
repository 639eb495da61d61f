using System;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Enables gathering diagnostic information on handlers.
	/// </summary>
	public sealed class ProcessedDataHandlerIsolator : IProcessedDataHandler, ISequenceable, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessedDataHandlerIsolator"/> class.
		/// </summary>
		/// <param name="handler">The handler.</param>
		/// <param name="maxFailureCount">The maximum failure count.</param>
		/// <param name="appLogger">The application logger.</param>
		/// <exception cref="ArgumentNullException"><paramref name="handler"/> cannot be null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="appLogger"/> cannot be null.</exception>
		public ProcessedDataHandlerIsolator(IProcessedDataHandler handler, int maxFailureCount, IAppLogger appLogger)
		{
			_appLogger = appLogger ?? throw new ArgumentNullException(nameof(appLogger));
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
			_maxFailureCount = maxFailureCount;
			_eventSource = ProcessorEventSource.Log.NewHandlerSource(handler);
			// Takes the wrapped handler's sequence so the wrapper stays in the same ordering
			// group.
			Sequence = (handler as ISequenceable)?.Sequence ?? Sequence.Last;
		}

		#endregion Constructors

		#region IProcessedDataHandler Members

		/// <inheritdoc/>
		public async ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
		{
			// Once disabled, the handler is bypassed, but data still goes on to the next handler
			// in the chain.
			if (_disabled)
			{
				await next(processedData).ConfigureAwait(false);
				return;
			}

			try
			{
				this._eventSource.Begin();
				await this._handler.HandleData(processedData, next).ConfigureAwait(false);
				// When the handler throws, End is not called.
				this._eventSource.End();
			}
			catch (OperationCanceledException)
			{
				// Do nothing.
			}
			catch (Exception exception)
			{
				_failures++;
				_appLogger.Error(new ProcessedDataHandlingException("Processed data handling failed", exception), "Processed data handling failed");

				// The handler is disabled on failure number maxFailureCount + 1, so with 3 it is
				// skipped after the fourth failure.
				if (_failures > _maxFailureCount)
				{
					_disabled = true;
					_appLogger.Error("Processed data handler " + this._handler.GetType().Name + " was disabled after reaching the failure limit.");
				}
			}
		}

		/// <inheritdoc/>
		public Sequence Sequence { get; }

		#endregion IProcessedDataHandler Members

		#region IDisposable Members

		/// <inheritdoc/>
		public void Dispose()
		{
			_eventSource.Dispose();
		}

		#endregion IDisposable Members

		#region Private Fields

		private readonly IAppLogger _appLogger;
		private readonly ProcessedDataHandlerEventSource _eventSource;

		// Internal to enable easy removal of wrapper
		internal readonly IProcessedDataHandler _handler;

		private readonly int _maxFailureCount;
		private bool _disabled;
		private int _failures;

		#endregion Private Fields
	}
}
