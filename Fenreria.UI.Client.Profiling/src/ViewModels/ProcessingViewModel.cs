/*
 * Holds the frame processing settings that a view binds to and keeps them in step with an
 * IFrameProcessingController. The constructor first seeds the sum and average counts from the
 * controller, then wires reactive pipelines in both directions. User edits to a count call the
 * controller's enable or disable methods, and the controller's change events write new counts back
 * into the properties. The selected convolution option flows into the Convolution property. Every
 * subscription is tied to the view model's lifetime through DisposeWith.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
    public class ProcessingViewModel : ViewModelBase
    {
        private readonly IFrameProcessingController _controller;

        private bool _allowAveraging;

        private bool _allowConvolution;

        private bool _allowSumming;

        private Convolution _convolution;

        private int _frameAverageCount;

        private int _frameSumCount;

        private OptionDescriptor<Convolution> _selectedConvolution;

        public ProcessingViewModel(IFrameProcessingController controller)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));

            Convolutions = new List<OptionDescriptor<Convolution>>
            {
                new OptionDescriptor<Convolution>(Convolution.None, SPResource.None, string.Empty),
                new OptionDescriptor<Convolution>(Convolution.LPF3X3, SPResource.LPF3X3, string.Empty),
                new OptionDescriptor<Convolution>(Convolution.LPF5X5, SPResource.LPF5X5, string.Empty),
                new OptionDescriptor<Convolution>(Convolution.LPF7X7, SPResource.LPF7X7, string.Empty),
                new OptionDescriptor<Convolution>(Convolution.LPF2_3X3, SPResource.LPF23X3, string.Empty),
                new OptionDescriptor<Convolution>(Convolution.LPF3_3X3, SPResource.LPF33X3, string.Empty)
            };

            // The first entry is Convolution.None, so a selection exists before the subscription
            // below starts reading it.
            SelectedConvolution = Convolutions[0];

            // A null selection yields Convolution.None instead of a null dereference.
            this.WhenAnyValue(x => x.SelectedConvolution)
                .Subscribe(c => Convolution = c?.Option ?? Convolution.None)
                .DisposeWith(this);

            // The counts are read before the pipelines below are wired, so the first value each
            // enable pipeline sees equals the controller's own and is filtered out by its
            // inequality check.
            FrameAverageCount = controller.FrameAveragingCount.Value;
            FrameSumCount = controller.FrameSummingCount.Value;

            // A positive edit reaches EnableFrameSumming only when summing is allowed and the
            // value differs from the controller's current count; negative values are dropped here.
            // Example: the controller reports 4 through FrameSummingCountChanged, the property
            // becomes 4, and this check sees 4 == 4, so nothing is sent back and the round trip
            // stops.
            this.WhenAnyValue(x => x.FrameSumCount)
                .DebounceUserInput()
                .ObserveOnTaskScheduler()
                .Where(_ => AllowSumming)
                .Where(fc => fc != _controller.FrameSummingCount.Value && fc > 0)
                .Subscribe(fc => _controller.EnableFrameSumming(new FrameCount(fc)))
                .DisposeWith(this);

            // Zero turns summing off. This path has no debounce and no AllowSumming check, and
            // WhenAnyValue emits the current value on subscribe, so a seeded count of 0 calls
            // DisableFrameSumming at once.
            this.WhenAnyValue(x => x.FrameSumCount)
                .Where(fc => fc == 0)
                .Subscribe(fc => _controller.DisableFrameSumming())
                .DisposeWith(this);

            // Same rules as the summing pipeline, applied to averaging.
            this.WhenAnyValue(x => x.FrameAverageCount)
                .DebounceUserInput()
                .ObserveOnTaskScheduler()
                .Where( _ => AllowAveraging)
                .Where(fc => fc != _controller.FrameAveragingCount.Value && fc > 0)
                .Subscribe(fc => _controller.EnableFrameAveraging(new FrameCount(fc)))
                .DisposeWith(this);

            // Zero disables averaging immediately, including the call made at construction when
            // the seeded count is 0.
            this.WhenAnyValue(x => x.FrameAverageCount)
                .Where(fc => fc == 0)
                .Subscribe(fc => _controller.DisableFrameAveraging())
                .DisposeWith(this);

            // Controller changes overwrite the properties, and those writes re-enter the pipelines
            // above; the inequality filters keep the echoes from being sent back.
            controller.FrameAveragingCountChanged.Subscribe(fc => FrameAverageCount = fc.Value).DisposeWith(this);
            controller.FrameSummingCountChanged.Subscribe(fc => FrameSumCount = fc.Value).DisposeWith(this);

            // Starts from the controller's current flag and follows IsProcessingEnabledChange
            // afterwards.
            _isProcessingEnabled =
                controller.IsProcessingEnabledChange
                          .ToProperty(this, x => x.IsProcessingEnabled, initialValue: _controller.IsProcessingEnabled)
                          .DisposeWith(this);
            // The Allow flags stay false until these lines, which run after every pipeline is
            // wired.
            AllowConvolution = true;

            AllowSumming = true;
            AllowAveraging = true;
        }

        /// <summary>
        /// List of Convolutions supported by the ViewModel
        /// </summary>
        public IReadOnlyList<OptionDescriptor<Convolution>> Convolutions { get; }

        /// <summary>
        /// Will we allow the user to select convolutions?
        /// </summary>
        public bool AllowConvolution
        {
            get => _allowConvolution;
            set => UpdateProperty(ref _allowConvolution, value);
        }

        /// <summary>
        /// The selected convolution
        /// </summary>
        public OptionDescriptor<Convolution> SelectedConvolution
        {
            get => _selectedConvolution;
            set => UpdateProperty(ref _selectedConvolution, value);
        }

        /// <summary>
        /// The current convolution
        /// </summary>
        public Convolution Convolution
        {
            get => _convolution;
            set => UpdateProperty(ref _convolution, value);
        }

        public int FrameAverageCount
        {
            get => _frameAverageCount;
            set => UpdateProperty(ref _frameAverageCount, value);
        }

        public int FrameSumCount
        {
            get => _frameSumCount;
            set => UpdateProperty(ref _frameSumCount, value);
        }

        public bool AllowSumming
        {
            get => _allowSumming;
            set => UpdateProperty(ref _allowSumming, value);
        }

        public bool AllowAveraging
        {
            get => _allowAveraging;
            set => UpdateProperty(ref _allowAveraging, value);
        }

        /// <summary>
        /// Is processing enabled?
        /// </summary>
        public bool IsProcessingEnabled => _isProcessingEnabled.Value || _controller.IsProcessingEnabled;

        /// <summary>
        /// Backs IsProcessingEnabled. That property also reads true whenever the controller's flag
        /// is true at the moment of the call, even if the last emitted value was false.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isProcessingEnabled;
    }
}
