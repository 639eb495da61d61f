using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Follows the console service's status: looks every two seconds and tells each change.
    /// </summary>
    public sealed class ConsoleServiceWatcher : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);
        private readonly BehaviorSubject<ConsoleServiceStatus> _status;
        private readonly Timer _timer;

        public ConsoleServiceWatcher()
        {
            _status = new BehaviorSubject<ConsoleServiceStatus>(ConsoleServiceHelper.GetStatus());
            _timer = new Timer(_ => Look(), null, Period, Period);
        }

        public ConsoleServiceStatus Status => _status.Value;

        /// <summary>
        /// Each status that differs from the one before (installed, path or running).
        /// </summary>
        public IObservable<ConsoleServiceStatus> StatusChange => _status.Skip(1);

        public void Dispose()
        {
            _timer.Dispose();
            _status.OnCompleted();
            _status.Dispose();
        }

        private void Look()
        {
            var status = ConsoleServiceHelper.GetStatus();
            var last = _status.Value;
            if (status.ServicePath != last.ServicePath || status.IsServiceRunning != last.IsServiceRunning)
            {
                _status.OnNext(status);
            }
        }
    }
}
