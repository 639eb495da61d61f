/*
 * Puts one controller over a frame buffer, the capture settings, the source start/stop status and
 * data-source server callbacks, turning callback routers into observables and cached properties.
 * The constructor builds each router, registers it with its server, calls EventRefresh, and ties
 * removal of the callback to the controller's disposal. Frame numbers run from 1 to the buffer
 * size. Dispatching a frame by number records that number, so CurrentFrameNumber reports it until
 * the buffer serves a new frame, which clears it. Start/stop status changes re-point the raw data
 * source router to the consumer's current raw trunk, whose frame-format changes feed
 * BufferedFrameSizeChange.
 */
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Fenreria.UI.Client.Controllers
{
    public class FrameCaptureController : DisposableBase, IFrameCaptureController
    {
        private readonly ICapture _capture;
        private readonly IConsumer _consumer;
        private readonly ISupportServerChange _dataSourceServerChange;
        private readonly IFrameBuffer _frameBuffer;
        private readonly IManageFrameComputers _frameComputersManager;
        private readonly RawDataSourceRouter _rawDataSourceRouter;
        private readonly ISourceStartStop _sourceStartStop;
        private ICoreLogicTrunk? _currentTrunk;
        private int? _lastNumberOfFrames;
        private int? _dispatchedFrameNumber;

        public FrameCaptureController(IFrameBuffer frameBuffer, IManageFrameComputers frameComputersManager,
            ICapture capture, ITrunkFactory trunkFactory,
            IConsumer consumer, ISourceStartStop sourceStartStop)
        {
            _frameBuffer = frameBuffer ?? throw new ArgumentNullException(nameof(frameBuffer));
            _frameComputersManager =
                frameComputersManager ?? throw new ArgumentNullException(nameof(frameComputersManager));
            _capture = capture ?? throw new ArgumentNullException(nameof(capture));
            // Both the capture-rate router and the frame-buffer router are registered on this
            // data-source server.
            _dataSourceServerChange = trunkFactory.GetSupportServer(CoreLogicType.DataSource);
            _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
            _sourceStartStop = sourceStartStop ?? throw new ArgumentNullException(nameof(sourceStartStop));
            _rawDataSourceRouter = new RawDataSourceRouter(nameof(FrameCaptureController));

            // The observable properties start as null! and are only assigned inside these
            // Configure methods, so they must all run before the controller is used.
            ConfigureFrameBufferEvents();
            ConfigureSourceStartStopEvents();
            ConfigureCaptureRateEvents();
            ConfigureCaptureEvents();
        }

        public ulong BufferedFrameSize => _capture.BufferedFrameSize;

        public IObservable<ulong> BufferedFrameSizeChange { get; private set; } = null!;

        public int CaptureRate { get; private set; }

        public IObservable<int> CaptureRateChange { get; private set; } = null!;

        /// <summary>
        /// The frame shown: the one last dispatched by number, until the buffer serves a new one.
        /// </summary>
        public int CurrentFrameNumber => _dispatchedFrameNumber ?? _frameBuffer.CurrentFrameNum;

        public IObservable<int> CurrentFrameNumberChange { get; private set; } = null!;

        public int FrameBufferSize
        {
            get => _frameBuffer.NumFrames;
            set => _frameBuffer.NumFrames = value;
        }

        public IObservable<int> FrameBufferSizeChange { get; private set; } = null!;

        public bool IsCapturing => _sourceStartStop.Status == DataSourceStatus.Running;

        public IObservable<bool> IsCapturingChange { get; private set; } = null!;

        public IList<int> LockedFrames => _frameBuffer.WriteProtectList;

        /// <summary>
        /// Scans frames 1 through FrameBufferSize and stops at the first one that has data; with a
        /// buffer size of 0 the range is empty and the result is false.
        /// </summary>
        public bool BufferHasData => Enumerable.Range(1, FrameBufferSize).Any(fn =>
        {
            var frame = _frameBuffer.GetFrame(fn);
            return frame != null && frame.HasData;
        });

        public FrameCount FrameCaptureCount { get; private set; }

        public IObservable<FrameCount> FrameCaptureCountChange { get; private set; } = null!;

        public void DispatchFrame(int frameNumber)
        {
            // Numbers outside 1..NumFrames are ignored without error, and _dispatchedFrameNumber
            // is left as it was; with NumFrames 10, both 0 and 11 do nothing.
            if (frameNumber > 0 && frameNumber <= _frameBuffer.NumFrames)
            {
                // Recorded before computing, so CurrentFrameNumber already reports this frame; the
                // next frame served by the buffer sets it back to null.
                _dispatchedFrameNumber = frameNumber;
                DispatchFrame(_frameBuffer.GetFrame(frameNumber));
            }
        }

        /// <summary>
        /// Dispatching a frame object directly leaves _dispatchedFrameNumber untouched.
        /// </summary>
        public void DispatchFrame(IFrame frame)
        {
            _frameComputersManager.ComputeFrame(frame);
        }

        public IFrame GetFrameFromBuffer(int frameNumber) => _frameBuffer.GetFrame(frameNumber);

        public IFrame GetFrameFromBufferForLoad(int frameNumber) => GetFrameFromBuffer(frameNumber);

        public void UnlockFrame(int frameNumber) => _frameBuffer.ReleaseWriteProtect(frameNumber);

        /// <summary>
        /// The buffer protects only its newest frame, so only that frame can be locked.
        /// </summary>
        public void LockFrame(int frameNumber)
        {
            if (frameNumber != _frameBuffer.CurrentFrameNum)
            {
                throw new ArgumentOutOfRangeException(nameof(frameNumber), frameNumber, "Only the current frame can be locked");
            }

            // Locking sets the buffer's write-protect flag rather than naming a frame, while
            // UnlockFrame releases protection by number.
            _frameBuffer.WriteProtectOn = true;
        }

        public void SetFrameCaptureCount(FrameCount frameCount)
        {
            // Zero stands for an infinite count on the capture side; for example, a finite count
            // of 50 is stored as 50, and Infinite is stored as 0.
            _capture.NumFramesToProcess = frameCount.IsInfinite ? 0 : frameCount.Value;
        }

        public void LockAllFrames()
        {
            _frameBuffer.WriteProtectAllOn = true;
        }

        private void ConfigureCaptureEvents()
        {
            var captureRouter = new CaptureChangeRouter();

            // The router's payload is ignored and NumFramesToProcess is re-read, with 0 mapped
            // back to FrameCount.Infinite, which reverses SetFrameCaptureCount.
            FrameCaptureCountChange = captureRouter.ObserveNumFramesToProcessChange()
                .Select(_ => _capture.NumFramesToProcess == 0 ? FrameCount.Infinite : new FrameCount(_capture.NumFramesToProcess));

            // Keeps FrameCaptureCount holding the latest value reported through the router.
            FrameCaptureCountChange.Subscribe(fc => FrameCaptureCount = fc);

            _capture.AddCallback(captureRouter);
            // EventRefresh runs after the subscription above is in place, so whatever it reports
            // reaches FrameCaptureCount.
            _capture.EventRefresh(captureRouter);

            Disposable.Create(() => _capture.RemoveCallback(captureRouter))
                .DisposeWith(this);
        }

        private void ConfigureCaptureRateEvents()
        {
            var captureRateRouter = new CaptureRateRouter();

            CaptureRateChange = captureRateRouter.ObserveRateChange();
            CaptureRateChange.Subscribe(r => CaptureRate = r);

            _dataSourceServerChange.AddCallback(captureRateRouter);
            _dataSourceServerChange.EventRefresh(captureRateRouter);

            // Same cleanup pattern as the other routers: on disposal the callback is removed from
            // the server.
            AddDisposable(Disposable.Create(() => _dataSourceServerChange.RemoveCallback(captureRateRouter)));
        }

        private void ConfigureFrameBufferEvents()
        {
            var frameBufferRouter = new FrameBufferRouter();

            // Re-reads FrameBufferSize and drops repeats of the last size seen; for example, sizes
            // 10, 10, 12 come out as 10, 12. Publish().RefCount() shares one subscription, so
            // _lastNumberOfFrames is updated once per change however many subscribers there are.
            FrameBufferSizeChange = frameBufferRouter.ObserveBufferSizeChange()
                .Select(_ => FrameBufferSize)
                .Where(frames => !_lastNumberOfFrames.HasValue || _lastNumberOfFrames.Value != frames)
                .Do(frames => _lastNumberOfFrames = frames).Publish().RefCount();

            var frameServe = frameBufferRouter.ObserveFrameServe();
            // Any frame served by the buffer ends the dispatched-frame override, so
            // CurrentFrameNumber falls back to the buffer's own current frame.
            frameServe.Subscribe(_ => _dispatchedFrameNumber = null).DisposeWith(this);
            var frameFormatChange = _rawDataSourceRouter.ObserveFrameFormatChange();
            // Emits only when the resolved frame number actually changes.
            CurrentFrameNumberChange = frameServe
                .Select(_ => CurrentFrameNumber)
                .DistinctUntilChanged();

            // The buffered size is re-read both when a frame is served and when the raw source
            // changes frame format, and repeats are suppressed.
            BufferedFrameSizeChange = frameServe
                .Merge(frameFormatChange)
                .Select(_ => BufferedFrameSize)
                .DistinctUntilChanged();

            _dataSourceServerChange.AddCallback(frameBufferRouter);
            _dataSourceServerChange.EventRefresh(frameBufferRouter);

            Disposable.Create(() => _dataSourceServerChange.RemoveCallback(frameBufferRouter))
                .DisposeWith(this);
        }

        private void ConfigureSourceStartStopEvents()
        {
            var sourceStartStopChangeRouter = new SourceStartStopChangeRouter();

            var statusChange = sourceStartStopChangeRouter.ObserveStatusChange();
            // Only the Running status counts as capturing; every other status maps to false.
            IsCapturingChange = statusChange.Select(s => s == DataSourceStatus.Running);

            // Every status change re-checks which raw trunk the consumer exposes, so the
            // frame-format router follows the active source.
            AddDisposable(statusChange.Subscribe(_ => SwapRawRouter()));
            // On disposal, detaches the raw router from whichever trunk is current at that time.
            AddDisposable(Disposable.Create(() => _currentTrunk?.RemoveCallbackSafe(_rawDataSourceRouter)));

            _sourceStartStop.AddCallback(sourceStartStopChangeRouter);
            _sourceStartStop.EventRefresh(sourceStartStopChangeRouter);

            AddDisposable(Disposable.Create(() => _sourceStartStop.RemoveCallback(sourceStartStopChangeRouter)));
        }

        private void SwapRawRouter()
        {
            var rawSourceTrunk = _consumer.RawDataSourceTrunk;
            // Reference comparison: an unchanged trunk is a no-op, so the router is never
            // registered twice on the same trunk.
            if (_currentTrunk == rawSourceTrunk)
                return;

            // The router is detached from the old trunk before being attached to the new one; if
            // the consumer now exposes no trunk, the router ends up attached to nothing.
            _currentTrunk?.RemoveCallbackSafe(_rawDataSourceRouter);
            _currentTrunk = rawSourceTrunk;
            _currentTrunk?.AddCallback(_rawDataSourceRouter);
        }
    }
}
