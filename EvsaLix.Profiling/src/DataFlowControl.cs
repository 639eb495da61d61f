using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Serializes start, stop and discrete capture behind one lock and raises a status event at
    /// every state change.
    /// </summary>
    public abstract class DataFlowControl : AsyncDisposableBase
    {
        private readonly SemaphoreSlim _flowControlLock = new SemaphoreSlim(1, 1);
        private DataFlowStatus _currentFlowStatus = DataFlowStatus.Stopped;

        /// <summary>
        /// Performs the actual work of turning the flow off.  Should not throw except in critical failure scenarios. If 
        /// this faults, not clear what the subsystem stage is in.
        /// </summary>
        /// <returns>Task that represents this operation</returns>
        protected abstract Task DisableFlow();

        /// <summary>
        /// Performs the actual work of capturing discrete frames and then completes.  If this faults, the subsystem is 
        /// in an undefined state.
        /// </summary>
        /// <returns>Task that represents this operation</returns>
        protected abstract Task CaptureDiscreteFrames(FrameCount frameCount);

        /// <summary>
        /// Performs the actual work of turning the flow on.  Should not throw except in critical failure 
        /// scenarios. If this faults, not clear what the subsystem stage is in.
        /// </summary>
        /// <returns>Task that represents this operation</returns>
        protected abstract Task EnableFlow();

        protected bool IsFlowEnabled => _currentFlowStatus == DataFlowStatus.Started;

        #region IDataFlow

        public async Task CaptureFrames(FrameCount frameCount)
        {
            // Stop, start and stop run under one lock hold, so no Start or Stop can slip in while
            // the frames are being captured.
            using var _ = await _flowControlLock.WaitAsyncAsDisposable().ConfigureAwait(false);
            await StopNoLock().ConfigureAwait(false);
            // Returns only once the subclass reports that the requested number of frames has been
            // captured.
            await StartNoLock(frameCount).ConfigureAwait(false);
            await StopNoLock().ConfigureAwait(false);
        }

        public event AsyncEventHandler<DataFlowStatusEventArgs>? FlowStatusChanged;

        public Task<DataFlowStatus> GetFlowStatus() => Task.FromResult(_currentFlowStatus);

        public async Task Start()
        {
            using var _ = await _flowControlLock.WaitAsyncAsDisposable().ConfigureAwait(false);
            // A null frame count means continuous flow rather than discrete capture.
            await StartNoLock(null).ConfigureAwait(false);
        }

        public async Task Stop()
        {
            using var _ = await _flowControlLock.WaitAsyncAsDisposable().ConfigureAwait(false);
            await StopNoLock().ConfigureAwait(false);
        }

        #endregion

        private async Task StopNoLock()
        {
            // Stopping when already stopped does nothing and raises no event.
            if (_currentFlowStatus == DataFlowStatus.Stopped) return;
            await DisableFlow().ConfigureAwait(false);
            _currentFlowStatus = DataFlowStatus.Stopped;
            await RaiseFlowStatusChanged(_currentFlowStatus).ConfigureAwait(false);
        }

        /// <summary>
        /// Disposal takes the lock through Stop, so it waits for any capture still running.
        /// </summary>
        protected override ValueTask DisposeAsync(bool disposing) =>
            disposing ? new ValueTask(Stop()) : default;

        private async Task RaiseFlowStatusChanged(DataFlowStatus status)
        {
            var sea = new DataFlowStatusEventArgs(status);
            FlowStatusChanged?.Invoke(this, sea);
            await sea.WaitForHandlers(default).ConfigureAwait(false);
        }

        private async Task StartNoLock(FrameCount? frameCount)
        {
            // Calling Start while running does nothing; Starting is raised before the flow is
            // enabled and Started only after it succeeds.
            if (_currentFlowStatus == DataFlowStatus.Started) return;
            try
            {
                _currentFlowStatus = DataFlowStatus.Starting;
                await RaiseFlowStatusChanged(_currentFlowStatus).ConfigureAwait(false);

                if (frameCount is null) await EnableFlow().ConfigureAwait(false);
                else await CaptureDiscreteFrames(frameCount).ConfigureAwait(false);

                _currentFlowStatus = DataFlowStatus.Started;
                await RaiseFlowStatusChanged(_currentFlowStatus).ConfigureAwait(false);
            }
            catch
            {
                // It could be in any state, so stop it.
                try { await StopNoLock().ConfigureAwait(false); } catch { }
                // The original exception is rethrown and any error from the cleanup stop is
                // ignored.
                throw;
            }
        }
    }
}
