using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Enables sending data to initialize subscriber states.
	/// </summary>
	public sealed class ProcessedDataHandlerInitializer : IProcessedDataHandler, ISequenceable, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessedDataHandlerInitializer"/> class.
		/// </summary>
		/// <param name="handler">The processed data handler.</param>
		/// <exception cref="ArgumentNullException"><paramref name="handler"/> cannot be null.</exception>
		public ProcessedDataHandlerInitializer(IProcessedDataHandler handler)
		{
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
			// Takes the wrapped handler's sequence so the wrapper stays in the same ordering
			// group, and goes last when no sequence is given.
			Sequence = (handler as ISequenceable)?.Sequence ?? Sequence.Last;
		}

		#endregion Constructors

		#region IProcessedDataHandler Members

		/// <inheritdoc/>
		public async ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
		{
			// The first live data marks this handler as initialized, and the lock makes sure it
			// never happens while the last frame is still being sent.
			if (_receivedData == false)
			{
				using (await _lastDataLock.WaitAsyncAsDisposable().ConfigureAwait(false))
				{
					_receivedData = true;
				}
			}

			await _handler.HandleData(processedData, next).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		public Sequence Sequence { get; }

		#endregion IProcessedDataHandler Members

		#region IDisposable Members

		/// <inheritdoc/>
		public void Dispose()
		{
			_handler.TryDispose();
		}

		#endregion IDisposable Members

		#region Public Members

		/// <summary>
		/// Sends last data if there was no data received.
		/// </summary>
		/// <param name="processedData">The last processed data.</param>
		/// <param name="next">The next handler.</param>
		/// <returns>A <see cref="ValueTask"/>.</returns>
		public async ValueTask TrySendLastData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
		{
			// This unlocked check skips the lock once the handler is initialized. It is repeated
			// under the lock because live data may arrive while waiting.
			if (_receivedData)
			{
				return;
			}

			using (await _lastDataLock.WaitAsyncAsDisposable().ConfigureAwait(false))
			{
				if (_receivedData)
				{
					return;
				}

				await _handler.HandleData(processedData, next).ConfigureAwait(false);
			}
		}

		#endregion Public Members

		#region Internal Members

		// Internal to enable easy removal of wrapper
		internal readonly IProcessedDataHandler _handler;

		#endregion Internal Members

		#region Private Fields

		private readonly SemaphoreSlim _lastDataLock = new SemaphoreSlim(1, 1);
		private bool _receivedData;

		#endregion Private Fields
	}
}
