/*
 * Turns the routers' events into Rx observables, each built with Observable.FromEvent, so
 * subscribing adds a handler to the router event and disposing the subscription removes it. No
 * value is sent at subscription: a stream emits only when its event fires. Most events pass the
 * changed server as an object sender. The typed streams cast that sender to the service interface
 * and read the property at that moment, so each value is the server's state when the event
 * arrives. If the cast or the read throws, Rx sends that exception to OnError and the stream ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;

namespace Fenreria.UI.Client
{
    /// <summary>
    /// The routers' events as observables. Each event's sender is the server that changed; where
    /// the stream carries a value, it is read from that server when the event arrives.
    /// </summary>
    public static partial class RouterExtensions
    {
        // Data source selection and start/stop

        public static IObservable<object> ObserveSelecting(this DataSourceChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.DSChanging += h, h => router.DSChanging -= h);

        /// <summary>
        /// Passes the raw sender on without projecting it, so a subscriber must cast it to read the
        /// newly selected source.
        /// </summary>
        public static IObservable<object> ObserveSelected(this DataSourceChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.DSChanged += h, h => router.DSChanged -= h);

        /// <summary>
        /// Also emits the raw sender; nothing about the failure is read here.
        /// </summary>
        public static IObservable<object> ObserveSelectFailed(this DataSourceChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.DSChangeFailed += h, h => router.DSChangeFailed -= h);

        /// <summary>
        /// The status is read from the sender as an ISourceStartStop when the event fires. If two
        /// events arrive close together, both can show the later status.
        /// </summary>
        public static IObservable<DataSourceStatus> ObserveStatusChange(this SourceStartStopChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.SourceStatusChange += h, h => router.SourceStatusChange -= h)
                .Select(s => ((ISourceStartStop)s).Status);

        /// <summary>
        /// Uses the single-type-argument FromEvent, so the event's handler takes the Exception
        /// itself. Each error arrives as an OnNext value, not as OnError, so the stream keeps
        /// running after a source error.
        /// </summary>
        public static IObservable<Exception> ObserveError(this SourceStartStopChangeRouter router) =>
            Observable.FromEvent<Exception>(h => router.SourceErrorChange += h, h => router.SourceErrorChange -= h);

        /// <summary>
        /// The online state of the given camera, on each online change.
        /// </summary>
        public static IObservable<bool> ObserveOnline(this RawDataSourceRouter router, IRawDataSource rawSource) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.CameraOnlineChange += h, h => router.CameraOnlineChange -= h)
                .Select(_ => rawSource.IsOnline);

        /// <summary>
        /// Casts twice: the sender to IRawDataSource, then its CurrentFrameFormat to
        /// IRawFrameFormat. A format object that is not an IRawFrameFormat throws, and the stream
        /// ends.
        /// </summary>
        public static IObservable<IRawFrameFormat> ObserveFrameFormatChange(this RawDataSourceRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.FrameFormatChange += h, h => router.FrameFormatChange -= h)
                .Select(s => (IRawFrameFormat)((IRawDataSource)s).CurrentFrameFormat);

        // Capture, frame buffer and processing

        public static IObservable<object> ObserveNumFramesToProcessChange(this CaptureChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.NumFramesToProcessChange += h, h => router.NumFramesToProcessChange -= h);

        /// <summary>
        /// The Void_Int event carries the new rate itself, so no server is read; the int is emitted
        /// as it was raised.
        /// </summary>
        public static IObservable<int> ObserveRateChange(this CaptureRateRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Int, int>(h => router.RateChange += h, h => router.RateChange -= h);

        /// <summary>
        /// Emits the sender only; the new buffer size has to be read from it by the subscriber.
        /// </summary>
        public static IObservable<object> ObserveBufferSizeChange(this FrameBufferRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.BufferSizeChange += h, h => router.BufferSizeChange -= h);

        /// <summary>
        /// Fires on each served frame and emits the raw sender; any frame data must be fetched from
        /// it.
        /// </summary>
        public static IObservable<object> ObserveFrameServe(this FrameBufferRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.FrameServe += h, h => router.FrameServe -= h);

        /// <summary>
        /// Reads FrameSummingCount from the sender as an IProcessor and wraps the number in a
        /// FrameCount value.
        /// </summary>
        public static IObservable<FrameCount> ObserveSummingCountChange(this ProcessorRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.SummingCountChange += h, h => router.SummingCountChange -= h)
                .Select(s => new FrameCount(((IProcessor)s).FrameSummingCount));

        /// <summary>
        /// Same as the summing stream, but for FrameAverageCount.
        /// </summary>
        public static IObservable<FrameCount> ObserveAveragingCountChange(this ProcessorRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.AveragingCountChange += h, h => router.AveragingCountChange -= h)
                .Select(s => new FrameCount(((IProcessor)s).FrameAverageCount));

        // Camera settings

        public static IObservable<double> ObserveGammaChange(this GammaRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.GammaChange += h, h => router.GammaChange -= h)
                .Select(s => ((IRawDataSource)s).Gamma);

        /// <summary>
        /// Reads Blacklevel from the sender cast to IEGB. Exposure and gain below are read from the
        /// same interface, each on its own event.
        /// </summary>
        public static IObservable<int> ObserveBlackLevelChange(this EGBRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.BlacklevelChange += h, h => router.BlacklevelChange -= h)
                .Select(s => ((IEGB)s).Blacklevel);

        /// <summary>
        /// Emits the exposure the IEGB server holds when ExposureChange fires.
        /// </summary>
        public static IObservable<double> ObserveExposureChange(this EGBRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ExposureChange += h, h => router.ExposureChange -= h)
                .Select(s => ((IEGB)s).Exposure);

        /// <summary>
        /// Emits the gain the IEGB server holds when GainChange fires.
        /// </summary>
        public static IObservable<double> ObserveGainChange(this EGBRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.GainChange += h, h => router.GainChange -= h)
                .Select(s => ((IEGB)s).Gain);

        /// <summary>
        /// The exposure range with no step (GetExposureRange gives a default value in its place).
        /// </summary>
        public static IObservable<RangeWithUnits<double>> ObserveExposureRangeChange(this EGBRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ExposureRangeChange += h, h => router.ExposureRangeChange -= h)
                .Select(s =>
                {
                    ((IEGB)s).GetExposureRange(out double min, out double max, out _, out string units);
                    // Min and max are used just as GetExposureRange returned them; nothing checks
                    // that min is at most max. The unit text is kept alongside them.
                    return new RangeWithUnits<double>(min, max, units);
                });

        /// <summary>
        /// Reads TriggerIn from the sender as an ITrigger; TriggerOut below works the same way.
        /// </summary>
        public static IObservable<bool> ObserveTriggerInChange(this TriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TriggerInChange += h, h => router.TriggerInChange -= h)
                .Select(s => ((ITrigger)s).TriggerIn);

        /// <summary>
        /// Emits the ITrigger's TriggerOut flag on each TriggerOutChange.
        /// </summary>
        public static IObservable<bool> ObserveTriggerOutChange(this TriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TriggerOutChange += h, h => router.TriggerOutChange -= h)
                .Select(s => ((ITrigger)s).TriggerOut);

        /// <summary>
        /// Emits the ITrigger's current TriggerInDelay on each TriggerInDelayChange.
        /// </summary>
        public static IObservable<double> ObserveTriggerInDelayChange(this TriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TriggerInDelayChange += h, h => router.TriggerInDelayChange -= h)
                .Select(s => ((ITrigger)s).TriggerInDelay);

        /// <summary>
        /// Builds a range from the three outputs of GetTriggerInDelayRange, read when the range
        /// event fires.
        /// </summary>
        public static IObservable<RangeWithUnits<double>> ObserveTriggerInDelayRangeChange(this TriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TriggerInDelayRangeChange += h, h => router.TriggerInDelayRangeChange -= h)
                .Select(s =>
                {
                    ((ITrigger)s).GetTriggerInDelayRange(out double min, out double max, out string unit);
                    // Unlike the exposure range, this getter has no step output, so nothing is
                    // dropped; min, max and unit go into the range unchanged.
                    return new RangeWithUnits<double>(min, max, unit);
                });

        /// <summary>
        /// Emits the ITrigger's TriggerInPolarity value on each polarity change.
        /// </summary>
        public static IObservable<TriggerPolarity> ObserveTriggerInPolarityChange(this TriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TriggerInPolarityChange += h, h => router.TriggerInPolarityChange -= h)
                .Select(s => ((ITrigger)s).TriggerInPolarity);

        /// <summary>
        /// Emits the ITrigger's current TriggerOutDelay on each TriggerOutDelayChange.
        /// </summary>
        public static IObservable<double> ObserveTriggerOutDelayChange(this TriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TriggerOutDelayChange += h, h => router.TriggerOutDelayChange -= h)
                .Select(s => ((ITrigger)s).TriggerOutDelay);

        /// <summary>
        /// The video trigger level is a string as the IVideoTrigger gives it; it is not parsed
        /// here.
        /// </summary>
        public static IObservable<string> ObserveVideoTriggerLevelChange(this VideoTriggerRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.VideoTriggerLevelChange += h, h => router.VideoTriggerLevelChange -= h)
                .Select(s => ((IVideoTrigger)s).VideoTriggerLevel);

        // Ultracal

        public static IObservable<bool> ObserveInProcessChange(this UltracalRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.InProcessChange += h, h => router.InProcessChange -= h)
                .Select(s => ((IUltracal)s).UltracalInProcess);

        /// <summary>
        /// Emits the raw sender when the FiveFramesAverage event fires.
        /// </summary>
        public static IObservable<object> ObserveFiveFrames(this UltracalRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.FiveFramesAverage += h, h => router.FiveFramesAverage -= h);

        /// <summary>
        /// Emits the raw sender on an Ultracal failure; no failure detail is read.
        /// </summary>
        public static IObservable<object> ObserveFailure(this UltracalRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.UltracalFailure += h, h => router.UltracalFailure -= h);

        /// <summary>
        /// Whether the beam is blocked, on each beam detection change.
        /// </summary>
        public static IObservable<bool> ObserveBeamDetectionChange(this UltracalBeamDetectionRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.BeamDetectionChange += h, h => router.BeamDetectionChange -= h)
                .Select(s => ((IUltracal)s).BeamBlocked);

        // Statistics and partitions

        public static IObservable<object> ObserveModeChange(this MasterStatisticChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ModeChange += h, h => router.ModeChange -= h);

        /// <summary>
        /// Each statistic stream on this router emits only the sender, so the subscriber reads the
        /// new frame count, time or mode from it.
        /// </summary>
        public static IObservable<object> ObserveFrameCountChange(this MasterStatisticChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.FrameCountChange += h, h => router.FrameCountChange -= h);

        /// <summary>
        /// Emits the raw sender on a statistic time change.
        /// </summary>
        public static IObservable<object> ObserveTimeChange(this MasterStatisticChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.TimeChange += h, h => router.TimeChange -= h);

        /// <summary>
        /// Emits the raw sender when the reset-on-start setting changes.
        /// </summary>
        public static IObservable<object> ObserveResetOnStartChange(this MasterStatisticChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ResetOnStartChange += h, h => router.ResetOnStartChange -= h);

        /// <summary>
        /// Bound to ResetChange; emits the raw sender on each reset.
        /// </summary>
        public static IObservable<object> ObserveReset(this MasterStatisticChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ResetChange += h, h => router.ResetChange -= h);

        /// <summary>
        /// Emits the raw sender when the number of partitions changes.
        /// </summary>
        public static IObservable<object> ObserveNumPartitionsChange(this PartitionsChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.NumPartitionsChange += h, h => router.NumPartitionsChange -= h);

        /// <summary>
        /// Emits the raw sender on a partition name change; which partition changed has to be read
        /// from it.
        /// </summary>
        public static IObservable<object> ObservePartitionNameChange(this PartitionsChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.PartitionNameChange += h, h => router.PartitionNameChange -= h);

        /// <summary>
        /// Emits the raw sender when the active partition changes.
        /// </summary>
        public static IObservable<object> ObserveActivePartition(this PartitionsChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ActivePartitionChange += h, h => router.ActivePartitionChange -= h);

        /// <summary>
        /// The partition whose format changed.
        /// </summary>
        public static IObservable<object> ObserveFormatChange(this PartitionChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.FormatChange += h, h => router.FormatChange -= h);

        // Programmable settings

        public static IObservable<object> ObserveBeamWidthBasisSettingChange(this ProgrammableCalculationChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.BeamWidthBasisSettingsChange += h, h => router.BeamWidthBasisSettingsChange -= h);

        /// <summary>
        /// The three programmable-settings streams share one router but are bound to separate
        /// events, so each fires only for its own setting.
        /// </summary>
        public static IObservable<object> ObserveKnifeEdgeSettingChange(this ProgrammableCalculationChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.KnifeEdgeSettingsChange += h, h => router.KnifeEdgeSettingsChange -= h);

        /// <summary>
        /// Emits the raw sender when the smallest-aperture settings change.
        /// </summary>
        public static IObservable<object> ObserveSmallestApertureSettingChange(this ProgrammableCalculationChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.SmallestApertureSettingsChange += h, h => router.SmallestApertureSettingsChange -= h);

        // Result processing

        public static IObservable<Unit> ObserveProcessingStart(this ResultProcessingChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ProcessingStart += h, h => router.ProcessingStart -= h)
                .Select(_ => Unit.Default);

        /// <summary>
        /// Drops the sender and emits Unit.Default, so only the timing of the event is passed on.
        /// </summary>
        public static IObservable<Unit> ObserveProcessingFinish(this ResultProcessingChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ProcessingFinish += h, h => router.ProcessingFinish -= h)
                .Select(_ => Unit.Default);

        // Power meters

        /// <summary>
        /// The meter the select-connect has now (null when none), on each of its changes.
        /// </summary>
        public static IObservable<IPMInfo> ObserveChanged(this PowerMeterChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.PMChanged += h, h => router.PMChanged -= h)
                .Select(s => ((IPowerMeterSelectConnect)s).SelectedPowerMeterInfo);

        /// <summary>
        /// Casts the sender to IPowerMeterConfig. ObserveChanged casts the same router's senders to
        /// IPowerMeterSelectConnect, so a sender must implement the interface that each event's
        /// stream expects.
        /// </summary>
        public static IObservable<string> ObserveWavelengthChange(this PowerMeterChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.WavelengthChange += h, h => router.WavelengthChange -= h)
                .Select(s => ((IPowerMeterConfig)s).WaveLength);

        /// <summary>
        /// Emits the meter's range as the string IPowerMeterConfig gives it.
        /// </summary>
        public static IObservable<string> ObserveRangeChange(this PowerMeterChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.RangeChange += h, h => router.RangeChange -= h)
                .Select(s => ((IPowerMeterConfig)s).Range);

        /// <summary>
        /// The channel in use of the selected meter (its IDString "Ch" and the channel's one-digit
        /// number from 1), null with none.
        /// </summary>
        public static IObservable<IChannelInfo> ObserveChannelChange(this PowerMeterChannelChangeRouter router) =>
            Observable.FromEvent<Fenreria.Interfaces.Events.Void_Object, object>(h => router.ChannelChange += h, h => router.ChannelChange -= h)
                .Select(s =>
                {
                    // The channel event's sender is read as the select-connect, which holds both
                    // the selected meter and its info.
                    var selectConnect = (IPowerMeterSelectConnect)s;
                    // With no meter selected, the stream emits null before the info is read.
                    var meter = selectConnect.SelectedPowerMeter;
                    // Channel is counted from 0 and the digit in IDString from 1, hence the +1.
                    // For example, with Channel 0 the lookup is "1", and an IDString "Ch1" matches
                    // because Substring(2, 1) takes the character after "Ch". If no channel
                    // matches, or the info or its ChannelInfo is null, the result is null.
                    return meter == null ? null : selectConnect.SelectedPowerMeterInfo?.ChannelInfo?.FirstOrDefault(c => c.IDString.Substring(2, 1) == (meter.Channel + 1).ToString());
                });

        /// <summary>
        /// ToList copies the event's list into a new list, so later changes to the router's list do
        /// not reach subscribers. A null list stays null through the ?. operator.
        /// </summary>
        public static IObservable<IReadOnlyList<IPMInfo>> ObservePowerMetersEnumerated(this PowerMeterEnumeratorChangeRouter router) =>
            Observable.FromEvent<IList<IPMInfo>>(h => router.PowerMetersEnumerated += h, h => router.PowerMetersEnumerated -= h)
                .Select(m => (IReadOnlyList<IPMInfo>)m?.ToList());
    }
}
