/*
 * Keeps the frame number, buffer size, capture rate and capturing flag in step with an
 * IFrameCaptureController. Controller changes arrive through subscriptions. User edits to
 * FrameNumber and BufferSize are clamped, debounced and sent back only when they differ from the
 * controller's value. Frame dispatch is held off while capturing or while the state broadcaster
 * reports loading.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using EvsaLix.Interfaces;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace Fenreria.UI.Client.ViewModels
{
    public class FrameBufferViewModel : ViewModelBase
    {
        private const int BUFFER_MINIMUM = 2;
        private const int BUFFER_MAXIMUM = 999;

        private readonly ObservableAsPropertyHelper<bool> _isCapturing;
        private readonly object _dispatchGate = new object();
        private int _bufferSize;
        private int _frameNumber;
        private double _frameRate;
        private bool _isFrameResizingEnabled;

        public FrameBufferViewModel(Controllers.IFrameCaptureController frameCaptureController,
            IStateBroadcaster stateBroadcaster)
        {
            if (frameCaptureController == null)
            {
                throw new ArgumentNullException(nameof(frameCaptureController));
            }
            if (stateBroadcaster == null)
            {
                throw new ArgumentNullException(nameof(stateBroadcaster));
            }

            // This writes the field and raises the change directly rather than through the setter.
            // The raised change still reaches the FrameNumber pipeline below, where the check
            // against CurrentFrameNumber stops it from being dispatched back.
            frameCaptureController.CurrentFrameNumberChange.Subscribe(position =>
                {
                    if (FrameNumber != position)
                    {
                        _frameNumber = position;
                        NotifyOfPropertyChange(nameof(FrameNumber));
                    }
                }).DisposeWith(this);
            frameCaptureController.FrameBufferSizeChange.Subscribe(size =>
                {
                    BufferSize = size;
                }).DisposeWith(this);
            frameCaptureController.CaptureRateChange.Subscribe(cr =>
                {
                    FrameRate = cr;
                }).DisposeWith(this);

            _isCapturing = frameCaptureController.IsCapturingChange.ToProperty(this, x => x.IsCapturing, initialValue: frameCaptureController.IsCapturing).DisposeWith(this);

            // IsFrameResizingEnabled reads IsCapturing in its getter, so its change is raised
            // whenever capture starts or stops.
            this.WhenAnyValue(x => x.IsCapturing).Subscribe(_ =>
            {
                NotifyOfPropertyChange(nameof(IsFrameResizingEnabled));
            }).DisposeWith(this);
            FrameRate = frameCaptureController.CaptureRate;
            FrameNumber = frameCaptureController.CurrentFrameNumber;
            BufferSize = frameCaptureController.FrameBufferSize;
            IsFrameResizingEnabled = true;

            // Capture and loading state are checked both before and after the debounce, because
            // either can change during the wait.
            this.WhenAnyValue(x => x.FrameNumber)
                .Where(f => !frameCaptureController.IsCapturing && !stateBroadcaster.IsLoading)
                .DebounceUserInput()
                .Where(f => !frameCaptureController.IsCapturing && !stateBroadcaster.IsLoading)
                .Where(f => f != frameCaptureController.CurrentFrameNumber)
                .ObserveOnTaskScheduler()
                .Subscribe(f =>
                    {
                        // The lock lets only one DispatchFrame call run at a time when callbacks
                        // on the task scheduler overlap.
                        lock (_dispatchGate)
                        {
                            try
                            {
                                frameCaptureController.DispatchFrame(f);
                            }
                            catch (NullReferenceException)
                            {
                            }
                        }
                    }).DisposeWith(this);

            // Values copied from the controller already equal FrameBufferSize, so only real user
            // edits are written back.
            this.WhenAnyValue(x => x.BufferSize)
                .DebounceUserInput()
                .Where(v => v != frameCaptureController.FrameBufferSize)
                .ObserveOnTaskScheduler()
                .Subscribe(size =>
                {
                    frameCaptureController.FrameBufferSize = size;

                }).DisposeWith(this);

            var canLoadCommand = this.WhenAnyValue(x => x.IsCapturing);

            // Both commands are enabled only while not capturing. Stepping past either end is
            // handled by the FrameNumber coercion below.
            LoadNextFrameCommand = ReactiveCommand.Create(() => FrameNumber = FrameNumber + 1, canLoadCommand.Select(c => !c).ObserveOnUIScheduler()).DisposeWith(this);
            LoadPreviousFrameCommand = ReactiveCommand.Create(() => FrameNumber = FrameNumber - 1, canLoadCommand.Select(c => !c).ObserveOnUIScheduler()).DisposeWith(this);

            this.CoerceProperty(x => x.BufferSize, bs =>
            {
                // This keeps the buffer size within 2..999: 1 becomes 2, and 1500 becomes 999.
                return bs < BUFFER_MINIMUM ? BUFFER_MINIMUM : (bs > BUFFER_MAXIMUM ? BUFFER_MAXIMUM : bs);
            });
            // Frames are numbered from 1 and wrap at the ends. With a buffer of 10, 11 (next from
            // the last frame) wraps to 1, 15 drops to 10, 0 (previous from frame 1) wraps to 10,
            // and -3 becomes 1.
            this.CoerceProperty(x => x.FrameNumber, fn =>
            {
                if (fn == BufferSize + 1)
                {
                    fn = 1;
                }
                else if (fn > BufferSize)
                {
                    fn = BufferSize;
                }
                else if (fn == 0)
                {
                    fn = BufferSize;
                }
                else if (fn < 0)
                {
                    fn = 1;
                }
                return fn;
            });
        }

        public double FrameRate
        {
            get => _frameRate;
            private set => UpdateProperty(ref _frameRate, value);
        }

        public int FrameNumber
        {
            get => _frameNumber;
            set => UpdateProperty(ref _frameNumber, value);
        }

        public int BufferSize
        {
            get => _bufferSize;
            set => UpdateProperty(ref _bufferSize, value);
        }

        public bool IsCapturing => _isCapturing.Value;

        public bool IsFrameResizingEnabled
        {
            // During capture, resizing is reported as disabled whatever the stored flag holds.
            get => _isFrameResizingEnabled && !IsCapturing;
            set => UpdateProperty(ref _isFrameResizingEnabled, value);
        }

        public ReactiveCommand<Unit, int> LoadNextFrameCommand { get; }

        public ReactiveCommand<Unit, int> LoadPreviousFrameCommand { get; }
    }
}
