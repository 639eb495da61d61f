/*
 * Controls trigger input, trigger output and video triggering. Input takes a polarity and a delay,
 * output takes only a delay, and video takes a level from VideoTriggerLevels. DisableTrigger and
 * DisableVideoTrigger turn them off. Delays come with ranges that carry units, and mode, polarity,
 * delays and video level each have a change stream.
 */
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces.RawDataSource.Config;
using System;
using System.Collections.Generic;

namespace Fenreria.UI.Client.Controllers
{
    public interface ITriggerController
    {
        /// <summary>
        /// Tells whether trigger output is available.
        /// </summary>
        bool IsTriggerOutSupported { get; }

        RangeWithUnits<double> TriggerInDelayRange { get; }

        IObservable<RangeWithUnits<double>> TriggerInDelayRangeChange { get; }

        double TriggerInDelay { get; }

        IObservable<double> TriggerInDelayChange { get; }

        /// <summary>
        /// Unlike the input delay range, this range has no change stream.
        /// </summary>
        RangeWithUnits<double> TriggerOutDelayRange { get; }

        double TriggerOutDelay { get; }

        IObservable<double> TriggerOutDelayChange { get; }

        TriggerMode TriggerMode { get; }

        IObservable<TriggerMode> TriggerModeChange { get; }

        TriggerPolarity TriggerInPolarity { get; }

        IObservable<TriggerPolarity> TriggerInPolarityChange { get; }

        IReadOnlyList<VideoTriggerLevel> VideoTriggerLevels { get; }

        VideoTriggerLevel VideoTriggerLevel { get; }

        IObservable<VideoTriggerLevel> VideoTriggerLevelChange { get; }

        void DisableTrigger();

        void DisableVideoTrigger();

        void EnableTriggerIn(TriggerPolarity polarity, double delay);

        void EnableTriggerOut(double delay);

        void EnableVideoTrigger(VideoTriggerLevel level);
    }
}
