/*
 * Adds subscriber management and discrete capture to DataFlowControl. In continuous mode every
 * push goes to all subscribers in sequence; for CaptureFrames, CaptureDiscreteFrames arms a frame
 * limit and a completion source, EnableFlow switches into discrete mode, and PushToHandlers counts
 * frames, forwarding only up to the limit and completing the capture when it is reached.
 * DisableFlow cancels a pending capture.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public abstract class DataFlowSource<THandler>
        : DataFlowControl
        where THandler : class
    {
        private readonly SequencedSubscriberList<THandler> _subscribers = new SequencedSubscriberList<THandler>();

        private bool _discrete = false;
        private bool _startingDiscrete = false;
        private TaskCompletionSource<bool>? _discreteCompletion;
        private long _frameCounter = 0;
        private FrameCount? _frameLimit;

        protected override async Task CaptureDiscreteFrames(FrameCount frameCount)
        {
            try
            {
                _frameLimit = frameCount;
                // Continuations run asynchronously so completing this from PushToHandlers does not
                // resume the capture inline on the pushing thread.
                _discreteCompletion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _startingDiscrete = true;
                await EnableFlow().ConfigureAwait(false);
                await _discreteCompletion.Task.ConfigureAwait(false);
            }
            finally
            {
                _startingDiscrete = false;
            }
        }

        protected override Task DisableFlow()
        {
            // A capture still waiting sees its task canceled, so CaptureDiscreteFrames ends with a
            // cancellation exception.
            _discreteCompletion?.TrySetCanceled();
            _discreteCompletion = null;
            return Task.CompletedTask;
        }

        protected override async ValueTask DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                await _subscribers.DisposeAsync().ConfigureAwait(false);
            }

            await base.DisposeAsync(disposing).ConfigureAwait(false);
        }

        protected override Task EnableFlow()
        {
            _frameCounter = 0;
            // _startingDiscrete is set only inside CaptureDiscreteFrames, so a plain Start enables
            // continuous mode and clears any earlier limit.
            _discrete = _startingDiscrete;
            if (!_startingDiscrete) _frameLimit = null;
            return Task.CompletedTask;
        }

        protected async ValueTask PushToHandlers(Func<THandler, ValueTask> pushAction)
        {
            if (!_discrete)
            {
                await _subscribers.AccessSubscribersInSequence(pushAction).ConfigureAwait(false);
            }
            else
            {
                var frameCount = Interlocked.Increment(ref _frameCounter);
                // With a limit of 3, pushes 1 to 3 reach subscribers, push 3 completes the
                // capture, and later pushes are dropped until the flow is disabled.
                if (frameCount <= _frameLimit!.Value)
                {
                    await _subscribers.AccessSubscribersInSequence(pushAction).ConfigureAwait(false);
                }

                if (frameCount == _frameLimit.Value)
                {
                    _discreteCompletion?.TrySetResult(true);
                }
            }
        }

        protected Task<IAsyncDisposable> SubscribeHandler(THandler handler) => _subscribers.Subscribe(handler);
    }
}
