using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// How the statistics of the results take their samples: every frame since the reset
    /// (Continuous), the first FrameCount frames (Frame), the last FrameCount frames (Window), or
    /// the frames of the first Time (Time).
    /// </summary>
    public enum StatisticMode
    {
        Continuous,
        Frame,
        Window,
        Time,
        Frames = Frame,
    }

    /// <summary>
    /// The statistics (min, max, mean, standard deviation, sample size) of every result of every
    /// partition. Changes call <see cref="IMasterStatisticChange"/>.
    /// </summary>
    public interface IMasterStatistic : ISupportServerChange
    {
        StatisticMode Mode { get; set; }

        int FrameCount { get; set; }

        TimeSpan Time { get; set; }

        /// <summary>
        /// Whether a start of the data source resets the statistics.
        /// </summary>
        bool ResetOnStart { get; set; }

        /// <summary>
        /// Starts the samples anew.
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// Told when a setting of the statistics (the sender) changes, and when they are reset.
    /// </summary>
    public interface IMasterStatisticChange : IServerChange
    {
        void ModeChanged(object sender);

        void FrameCountChanged(object sender);

        void TimeChanged(object sender);

        void ResetOnStartChanged(object sender);

        void StatisticsReset(object sender);
    }
}
