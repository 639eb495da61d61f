/*
 * Pairs processed data from one flow with result values from another when their timestamps match,
 * and passes each matched pair as a ProfilingDataSet to the subscribed handlers in sequence.
 * HandleData and HandleValues each store their newest item under a shared lock, then call
 * CombineData only when both stored timestamps are present and equal. The first Subscribe call
 * connects the combiner to both flows, and DisposeAsync disconnects them before it takes both
 * locks and releases the stored data and the handlers.
 */
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public sealed class ProfilingDataSetCombiner
        : IAsyncDisposable
        , IProcessedDataHandler
        , IResultValuesHandler
    {
        /// <summary>
        /// Key under which each result collection carries its timestamp, for the full aperture.
        /// </summary>
        private static readonly ResultValueIdentifier TimeStampIdentifier = ResultNames.Timestamp.ForAperture ( ApertureName.Full );
        private readonly SequencedSubscriberList<IProfilingDataSetHandler> _handlers;

        private readonly IProcessedDataFlow _processedDataFlow;
        private readonly IResultsFlow _resultsFlow;

        /// <summary>
        /// Shared by both callbacks, so stored items and timestamps are replaced and compared
        /// together; CombineData runs while it is held, so handlers see one pair at a time.
        /// </summary>
        private readonly SemaphoreSlim _combinerLock = new ( 1, 1 );

        /// <summary>
        /// 0 while live, 1 once DisposeAsync has run; the exchange makes a second DisposeAsync call
        /// return at once.
        /// </summary>
        private int _disposed;

        private IProcessedData? _lastData;
        private DateTime? _lastDataTimeStamp;

        private IResultValueCollection? _lastResults = null;
        private DateTime? _lastResultsTimeStamp;
        private readonly SemaphoreSlim _subscribeLock = new ( 1, 1 );
        private CompositeAsyncDisposable? _subscribeDisposables;

        public ProfilingDataSetCombiner ( IProcessedDataFlow processedDataFlow, IResultsFlow resultsFlow )
        {
            _processedDataFlow = processedDataFlow ?? throw new ArgumentNullException ( nameof ( processedDataFlow ) );
            _resultsFlow = resultsFlow ?? throw new ArgumentNullException ( nameof ( resultsFlow ) );
            _handlers = new SequencedSubscriberList<IProfilingDataSetHandler> ();
        }

        public async ValueTask DisposeAsync ()
        {
            if ( Interlocked.Exchange ( ref _disposed, 1 ) != 0 )
            {
                return;
            }

            if ( _subscribeDisposables is not null )
            {
                await _subscribeDisposables.DisposeAsync ().ConfigureAwait ( false );
            }

            // Waiting on both locks lets a running Subscribe or callback finish before the stored
            // data and the handlers are released.
            await _subscribeLock.WaitAsync ().ConfigureAwait ( false );
            await _combinerLock.WaitAsync ().ConfigureAwait ( false );
            // Under the lock, so data that a callback stores is released once, here.
            _lastData?.Dispose ();
            await _handlers.DisposeAsync ().ConfigureAwait ( false );

            _subscribeLock.Dispose ();
            _combinerLock.Dispose ();
        }

        public async ValueTask HandleData ( IProcessedData processedData, ProcessedDataHandlerDelegate next )
        {
            using ( await _combinerLock.WaitAsyncAsDisposable ().ConfigureAwait ( false ) )
            {
                // Only the newest data is held: with data at T1, then at T2, and results at T1
                // arriving after both, the T1 data has already been released and no pair is made.
                _lastData?.Dispose ();
                // Borrowed so the combiner holds its own reference, which it releases when the
                // next data replaces it or on disposal.
                _lastData = processedData.Borrow ();
                // Null when the metadata has no time entry, and such data never matches.
                _lastDataTimeStamp = ( ( IMetadataProvider ) _lastData.Metadata ).GetMetadata<DateTime?> ( ReservedMetadataKeys.Time );

                if ( TimeStampsMatch ( _lastDataTimeStamp, _lastResultsTimeStamp ) )
                {
                    await CombineData ().ConfigureAwait ( false );
                }
            }
        }

        public async ValueTask HandleValues ( IResultValueCollection resultValues )
        {
            using ( await _combinerLock.WaitAsyncAsDisposable ().ConfigureAwait ( false ) )
            {
                _lastResults = resultValues;
                if ( resultValues.TryGetValue ( TimeStampIdentifier, out DateTimeResultValue? timeStampResult ) )
                {
                    _lastResultsTimeStamp = timeStampResult.Value;
                }
                else _lastResultsTimeStamp = null;

                if ( TimeStampsMatch ( _lastDataTimeStamp, _lastResultsTimeStamp ) )
                {
                    await CombineData ().ConfigureAwait ( false );
                }
            }
        }

        private static bool TimeStampsMatch ( DateTime? dataTimeStamp, DateTime? resultsTimeStamp )
        {
            // Both must be present: two missing timestamps give false, not a match.
            if ( dataTimeStamp == null || resultsTimeStamp == null )
            {
                return false;
            }

            return dataTimeStamp.Value == resultsTimeStamp.Value;
        }

        private async ValueTask CombineData ()
        {
            // The data set takes a second borrow, so disposing it after the handlers return still
            // leaves the stored data held; a later result with the same timestamp combines it
            // again.
            using ( var dataSet = new ProfilingDataSet ( _lastData!.Borrow (), _lastResults ) )
            {
                await _handlers.AccessSubscribersInSequence ( s => s.HandleData ( dataSet ) ).ConfigureAwait ( false );
            }
        }

        public async Task<IAsyncDisposable> Subscribe ( IProfilingDataSetHandler handler )
        {
            // Compares 1 with 1, which reads the flag atomically without changing it.
            if ( Interlocked.CompareExchange ( ref _disposed, 1, 1 ) == 1 )
            {
                throw new ObjectDisposedException ( GetType ().Name );
            }

            var subscription = await _handlers.Subscribe ( handler ).ConfigureAwait ( false );

            try
            {
                // Checked again inside the lock, so that two concurrent first subscribers connect
                // to the flows only once, while later calls skip the lock.
                if ( _subscribeDisposables is null )
                {
                    using ( await _subscribeLock.WaitAsyncAsDisposable ().ConfigureAwait ( false ) )
                    {
                        if ( _subscribeDisposables is null )
                        {
                            _subscribeDisposables = new CompositeAsyncDisposable ();
                            await _subscribeDisposables.AddDisposable ( await _processedDataFlow.Subscribe ( this ).ConfigureAwait ( false ) ).ConfigureAwait ( false );
                            await _subscribeDisposables.AddDisposable ( await _resultsFlow.Subscribe ( this ).ConfigureAwait ( false ) ).ConfigureAwait ( false );
                        }
                    }
                }
            }
            catch
            {
                // If connecting to the flows fails, this handler's subscription is removed before
                // the exception is rethrown.
                await subscription.TryDisposeAsync ().ConfigureAwait ( false );
                throw;
            }

            return subscription;
        }
    }
}
