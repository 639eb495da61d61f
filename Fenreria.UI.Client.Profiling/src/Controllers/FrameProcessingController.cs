/*
 * Controls the processor's frame summing and averaging counts behind an enable flag. While
 * processing is disabled, both counts are held at 1. Any count change the processor reports while
 * disabled is pushed back to 1. Both change streams are published and connected in the
 * constructor, and the enable state is held in a BehaviorSubject.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class FrameProcessingController : DisposableBase, IFrameProcessingController
    {
        private readonly BehaviorSubject<bool> _processingEnabledObservable;
        private readonly IProcessor _processor;

        public FrameProcessingController(IProcessor processor)
        {
            _processor = processor ?? throw new ArgumentNullException(nameof(processor));
            IsProcessingEnabled = true;
            // A BehaviorSubject replays its latest value, so each new subscriber immediately
            // receives the current enabled state, starting with true.
            _processingEnabledObservable = new BehaviorSubject<bool>(true)
                .DisposeWith(this);

            if (processor is not ISupportServerChange server)
            {
                throw new ArgumentException("The processor does not support server change callbacks.");
            }

            var router = new ProcessorRouter();

            var summingCountObserver = router.ObserveSummingCountChange().Publish();
            FrameSummingCountChanged = summingCountObserver;
            // While disabled, any summing-count change reported by the processor is reset to 1.
            // The subscription is made before Connect, so no early event is missed.
            summingCountObserver.Where(_ => !IsProcessingEnabled)
                .Subscribe(_ => DisableFrameSumming())
                .DisposeWith(this);

            summingCountObserver.Connect().DisposeWith(this);

            var averagingCountObserver = router.ObserveAveragingCountChange().Publish();
            FrameAveragingCountChanged = averagingCountObserver;
            averagingCountObserver.Where(_ => !IsProcessingEnabled)
                .Subscribe(_ => DisableFrameAveraging())
                .DisposeWith(this);

            averagingCountObserver.Connect().DisposeWith(this);

            // No EventRefresh is called here, so the change streams report only changes made after
            // registration.
            server.AddCallback(router);
            AddDisposable(Disposable.Create(() => server.RemoveCallback(router)));
        }

        public IObservable<FrameCount> FrameSummingCountChanged { get; }

        public IObservable<FrameCount> FrameAveragingCountChanged { get; }

        public FrameCount FrameSummingCount => new FrameCount(_processor.FrameSummingCount);

        public FrameCount FrameAveragingCount => new FrameCount(_processor.FrameAverageCount);

        public bool IsProcessingEnabled { get; private set; }

        public IObservable<bool> IsProcessingEnabledChange => _processingEnabledObservable;

        public void DisableFrameAveraging()
        {
            // Writes only when the count is not already 1, which avoids a redundant set.
            if (_processor.FrameAverageCount != 1)
            {
                _processor.FrameAverageCount = 1;
            }
        }

        public void DisableFrameProcessing()
        {
            // The flag is cleared before the resets, so any change callbacks they trigger see
            // processing as disabled. The Disable call those callbacks make then finds the count
            // already at 1 and does nothing.
            IsProcessingEnabled = false;
            DisableFrameAveraging();
            DisableFrameSumming();

            _processingEnabledObservable.OnNext(false);
        }

        public void DisableFrameSumming()
        {
            if (_processor.FrameSummingCount != 1)
            {
                _processor.FrameSummingCount = 1;
            }
        }

        public void EnableFrameAveraging(FrameCount frameCount)
        {
            // When processing is disabled, the requested count is replaced with 1; for example,
            // EnableFrameAveraging(8) while disabled writes 1, or nothing if the count is already
            // 1.
            var averageCount = (ushort)frameCount.Value;

            if (!IsProcessingEnabled)
            {
                averageCount = 1;
            }

            if (_processor.FrameAverageCount != averageCount)
            {
                _processor.FrameAverageCount = averageCount;
            }
        }

        public void EnableFrameProcessing()
        {
            // Re-enabling does not restore earlier counts; both stay at 1 until EnableFrameSumming
            // or EnableFrameAveraging is called again.
            IsProcessingEnabled = true;

            _processingEnabledObservable.OnNext(true);
        }

        public void EnableFrameSumming(FrameCount frameCount)
        {
            // Same rules as EnableFrameAveraging, applied to the summing count.
            var sumCount = (ushort)frameCount.Value;

            if (!IsProcessingEnabled)
            {
                sumCount = 1;
            }

            if (_processor.FrameSummingCount != sumCount)
            {
                _processor.FrameSummingCount = sumCount;
            }
        }
    }
}
