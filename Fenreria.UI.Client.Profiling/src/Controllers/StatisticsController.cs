/*
 * Exposes a master statistic object to the UI. Reset-on-start, mode, frame count and time can be
 * read or written directly through properties, and each also has a change observable. All streams
 * come from one change router registered as a callback on the master statistic. Each router
 * notification re-reads the current value from the master statistic rather than carrying it.
 */
using EvsaLix.Extensions;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Controllers
{
    public class StatisticsController : DisposableBase, IStatisticsController
    {
        private readonly IMasterStatistic _masterStatistic;

        public StatisticsController(IMasterStatistic masterStatistic)
        {
            _masterStatistic = masterStatistic ?? throw new ArgumentNullException(nameof(masterStatistic));
            var router = new MasterStatisticChangeRouter();

            // Publish with an immediate Connect makes each stream hot from construction, sharing
            // one router subscription among all subscribers. Late subscribers miss earlier values,
            // and each connection is disposed with the controller.
            var resetOnStart = router.ObserveResetOnStartChange().Select(_ => _masterStatistic.ResetOnStart).Publish();
            AddDisposable(resetOnStart.Connect());
            ResetStatisticsOnCaptureEnableChange = resetOnStart;

            var currentMode = router.ObserveModeChange().Select(_ => _masterStatistic.Mode).Publish();
            AddDisposable(currentMode.Connect());
            CurrentModeChange = currentMode;

            var frameCount = router.ObserveFrameCountChange().Select(_ => _masterStatistic.FrameCount).Publish();
            AddDisposable(frameCount.Connect());
            FrameCountChange = frameCount;

            var time = router.ObserveTimeChange().Select(_ => _masterStatistic.Time).Publish();
            AddDisposable(time.Connect());
            TimeChange = time;

            var reset = router.ObserveReset().Select(_ => Unit.Default).Publish();
            AddDisposable(reset.Connect());
            StatisticsReset = reset;

            // The streams are connected before the callback is added, and the removal is
            // registered first. EventRefresh then asks the master statistic to report its current
            // state through the router.
            AddDisposable(Disposable.Create(() => masterStatistic.RemoveCallback(router)));
            masterStatistic.AddCallback(router);
            masterStatistic.EventRefresh(router);
        }

        public bool ResetStatisticsOnCaptureEnable
        {
            get => _masterStatistic.ResetOnStart;
            set => _masterStatistic.ResetOnStart = value;
        }

        public IObservable<bool> ResetStatisticsOnCaptureEnableChange { get; }

        public StatisticMode CurrentMode => _masterStatistic.Mode;

        public IObservable<StatisticMode> CurrentModeChange { get; }

        public int FrameCount => _masterStatistic.FrameCount;

        public IObservable<int> FrameCountChange { get; }

        public TimeSpan Time => _masterStatistic.Time;

        public IObservable<TimeSpan> TimeChange { get; }

        public IObservable<Unit> StatisticsReset { get; }

        public void EnableFrameCount(int frameCount)
        {
            // Counts below 1 are clamped, so 0 or -5 become 1. The mode is set before the count.
            if (frameCount < 1)
            {
                frameCount = 1;
            }
            _masterStatistic.Mode = StatisticMode.Frame;
            _masterStatistic.FrameCount = frameCount;
        }

        public void EnableTime(TimeSpan timeWindow)
        {
            // The time window is passed on without any check.
            _masterStatistic.Mode = StatisticMode.Time;
            _masterStatistic.Time = timeWindow;
        }

        public void EnableWindow(int frameCount)
        {
            if (frameCount < 1)
            {
                frameCount = 1;
            }
            _masterStatistic.Mode = StatisticMode.Window;
            _masterStatistic.FrameCount = frameCount;
        }

        public void EnableContinuous()
        {
            // FrameCount and Time are left as they were.
            _masterStatistic.Mode = StatisticMode.Continuous;
        }

        public void ResetStatistics()
        {
            // Listeners learn of the reset through StatisticsReset when the router reports it.
            _masterStatistic.Reset();
        }
    }
}
