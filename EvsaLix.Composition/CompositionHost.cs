using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.UI;

namespace EvsaLix.Composition
{
    /// <summary>
    /// A built program: its graph, the shell that runs it, its background runners and its
    /// shutdown. Disposing it disposes the graph and so the singletons it made (window
    /// attachments, handlers, the logger).
    /// </summary>
    public sealed class CompositionHost : IDisposable
    {
        private readonly List<IBackgroundRunner> _startedRunners = new List<IBackgroundRunner>();

        internal CompositionHost(CompositionGraph graph)
        {
            Graph = graph;
        }

        public CompositionGraph Graph { get; }

        /// <summary>
        /// Runs the shell registered in the graph until it closes, and returns its exit code.
        /// </summary>
        public Task<int> RunAsync()
        {
            if (Graph.GetRegistration(typeof(IShellRunner)) == null)
            {
                throw new InvalidOperationException("No shell is registered: the host has nothing to run.");
            }

            return Graph.GetInstance<IShellRunner>().RunAsync(this);
        }

        /// <summary>
        /// Starts the background runners one after the other in the order of their sequences
        /// (runners of one sequence in the order they were registered), each with an equal share
        /// of the progress, which is complete when the runner's start has ended; the whole is
        /// complete when the last has started (at once when there is none).
        /// </summary>
        public async Task StartBackgroundRunnersAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
        {
            if (progressChangeHandler == null) throw new ArgumentNullException(nameof(progressChangeHandler));
            var runners = GetAll<IBackgroundRunner>().OrderBy(r => r.Sequence).ToList();
            var splitter = new ProgressSplitter(progressChangeHandler);
            var shares = runners.Select(_ => splitter.Split()).ToList();
            using (progressChangeHandler.Complete())
            {
                for (var i = 0; i < runners.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    using (shares[i].Complete())
                    {
                        lock (_startedRunners)
                        {
                            _startedRunners.Add(runners[i]);
                        }

                        await runners[i].StartAsync(shares[i], cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Asks each shutdown handler in turn whether to keep the program open; the first that
        /// says so ends the asking and the result is false. Otherwise each handler is told of the
        /// shutdown, the started runners are stopped (the last started first), and the result is
        /// true: the shell may close.
        /// </summary>
        public async Task<bool> RequestShutdownAsync(ShutdownCause cause)
        {
            var notification = new ShutdownNotification(Graph.GetInstance<ApplicationArguments>(), cause);
            var handlers = GetAll<IShutdownHandler>().ToList();
            foreach (var handler in handlers)
            {
                if (await handler.ShouldCancelShutdown(notification).ConfigureAwait(false))
                {
                    return false;
                }
            }

            foreach (var handler in handlers)
            {
                await handler.HandleShutdown(notification).ConfigureAwait(false);
            }

            IBackgroundRunner[] started;
            lock (_startedRunners)
            {
                started = _startedRunners.AsEnumerable().Reverse().ToArray();
                _startedRunners.Clear();
            }

            foreach (var runner in started)
            {
                await runner.StopAsync(CancellationToken.None).ConfigureAwait(false);
            }

            return true;
        }

        public void Dispose()
        {
            Graph.Dispose();
        }

        private IEnumerable<T> GetAll<T>() where T : class
        {
            return Graph.GetRegistration(typeof(IEnumerable<T>)) == null ? Enumerable.Empty<T>() : Graph.GetAllInstances<T>();
        }
    }
}
