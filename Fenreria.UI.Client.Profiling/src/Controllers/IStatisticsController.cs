/*
 * Selects how statistics accumulate: continuously, over a frame count, over a time span, or over a
 * frame window. The mode, count and time can each be observed. StatisticsReset emits a Unit
 * signal, and a flag sets whether a reset happens when capture is enabled.
 */
using Fenreria.Interfaces.ResultEngine;
using System;
using System.Reactive;

namespace Fenreria.UI.Client.Controllers
{
    public interface IStatisticsController
    {
        bool ResetStatisticsOnCaptureEnable { get; set; }

        IObservable<bool> ResetStatisticsOnCaptureEnableChange { get; }

        StatisticMode CurrentMode { get; }

        IObservable<StatisticMode> CurrentModeChange { get; }

        int FrameCount { get; }

        IObservable<int> FrameCountChange { get; }

        TimeSpan Time { get; }

        IObservable<TimeSpan> TimeChange { get; }

        IObservable<Unit> StatisticsReset { get; }

        void EnableContinuous();

        void EnableFrameCount(int frameCount);

        void EnableTime(TimeSpan timeWindow);

        void EnableWindow(int frameCount);

        void ResetStatistics();
    }
}
