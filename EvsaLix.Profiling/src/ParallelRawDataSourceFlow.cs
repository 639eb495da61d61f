using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Raw data distributor. Data sent subscribers from one producer thread at a time, in parallel.
	/// </summary>
	public sealed class ParallelRawDataSourceFlow : IRawDataFlow
	{
		private SequencedSubscriberList<IRawDataHandler> _subscriberList;

		/// <summary>
		/// Initializes a new instance of the <see cref="ParallelRawDataSourceFlow"/> class.
		/// </summary>
		public ParallelRawDataSourceFlow()
		{
			_subscriberList = new SequencedSubscriberList<IRawDataHandler>();
		}

		#region IRawDataFlow Members

		/// <inheritdoc />
		public ValueTask DisposeAsync()
		{
			return _subscriberList.DisposeAsync();
		}

		/// <inheritdoc />
		public ValueTask HandleData(IRawData rawData, RawDataHandlerDelegate next)
		{
			// Runs once per raw data item, inside the subscriber list's access, so subscribing and
			// unsubscribing wait until every sequence group has finished.
			ValueTask Action(IEnumerable<IGrouping<Sequence, IRawDataHandler>> sequencedSubscribers)
			{
				async ValueTask Inner()
				{
					// The borrowed reference keeps the raw buffers alive until all groups finish,
					// even if the caller disposes its own reference first.
					using var data = rawData.Borrow();

					foreach (var sequence in sequencedSubscribers)
					{
						// Handlers in one sequence group run concurrently, and the next group
						// starts only after the whole group completes.
						await sequence.Select(h => h.HandleData(rawData, next)).ToList().WhenAll().ConfigureAwait(false);
					}
				}

				return Inner();
			}

			// All data used at the same time while handling, so one of following options are used:
			// 1) Wait until all processing is run by halting subscribers to be added and removed
			// 2) Copy raw data to internal buffer and handle the data in the background

			// Currently, option #1 is used for simplicity.
			return _subscriberList.AccessSubscribers(Action);
		}

		/// <inheritdoc />
		public Task<IAsyncDisposable> Subscribe(IRawDataHandler handler)
		{
			return _subscriberList.Subscribe(handler);
		}

		#endregion IRawDataFlow Members
	}
}
