/*
 * Lets a derived source register handlers and push data to them through a SequencedSubscriberList,
 * with no start, stop or frame-limit state, so every push reaches the current subscribers in
 * sequence.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
    public abstract class AlwaysOnDataFlowSource<THandler>
        : AsyncDisposableBase
        where THandler : class
    {
        private readonly SequencedSubscriberList<THandler> _subscribers = new SequencedSubscriberList<THandler>();

        protected Task<IAsyncDisposable> SubscribeHandler(THandler handler) => _subscribers.Subscribe(handler);

        protected ValueTask PushToHandlers(Func<THandler, ValueTask> pushAction) =>
            _subscribers.AccessSubscribersInSequence(pushAction);

        protected override async ValueTask DisposeAsync(bool disposing)
        {
            // The base disposal runs first; the subscriber list is disposed after it, and only on
            // explicit disposal.
            await base.DisposeAsync(disposing).ConfigureAwait(false);
            if (disposing)
            {
                await _subscribers.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
