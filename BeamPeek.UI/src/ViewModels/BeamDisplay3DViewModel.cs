/*
 * Turns beam profile frames into 3D discs for a carousel. Each time the "BPRun" result publishes a
 * list of caustic data points, every point whose z location is new, or whose beam width has
 * changed, becomes a disc sampled from the latest frame around the current centroid. Frames,
 * centroid X/Y and pixel pitch come from separate subscriptions that only cache their latest
 * value, so each disc uses whatever arrived last. Discs go straight to the attached carousel while
 * it is active and are queued otherwise. An empty or unreadable run result clears the cache, the
 * queue and the carousel.
 */
namespace BeamPeek.UI.ViewModels
{
    using BeamPeek.Interfaces.ResultEngine;
    using EvsaLix.UI;
    using EvsaLix.UI.Adapters;
    using EvsaLix.UI.BeamDisplay;
    using EvsaLix.UI.Results;
    using EvsaLix.UI.ViewModels;
    using ReactiveUI;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.UI.Client.Results;
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;
    using EvsaLix.Extensions;

    /// <summary>
    /// Discs are only delivered after AttachToCarousel has supplied a non-null carousel; until then
    /// they accumulate in the pending queue.
    /// </summary>
    public class BeamDisplay3DViewModel : ThreeDimensionalBeamDisplayViewModel, ICarouselStreamer
    {
        /// <summary>
        /// Beam width in pixels up to which every pixel is sampled; for a 300 px beam the sample
        /// step becomes 300 / 100 = 3 px.
        /// </summary>
        private const double SAMPLE_EVERY_PIXEL_BEAM_WIDTH = 100;
        /// <summary>
        /// Alpha reached at the disc rim, on the 0–255 scale used by FromArgb below.
        /// </summary>
        private const double MIN_ALPHA_VALUE = 155;
        /// <summary>
        /// Fraction of the normalised radius at which the alpha fade toward MIN_ALPHA_VALUE begins.
        /// </summary>
        private const double BEGIN_ALPHA_GRADIENT_AT = 0.9;

        /// <summary>
        /// A disc reaches this many beam widths out from the centroid, as far as the carousel's
        /// selected-disc outline.
        /// </summary>
        private const double DISC_RADIUS_PER_BEAM_WIDTH = 0.667;

        private readonly EvsaLix.Results.Translation.ILengthTranslator _widthTranslator;
        private readonly IDistanceTranslator _zTranslator;

        /// <summary>
        /// Written only by the activity pipeline in the constructor and read by AddDisc to choose
        /// between delivering a disc and queueing it.
        /// </summary>
        private bool _active;
        /// <summary>
        /// A BehaviorSubject seeded with null, so CombineLatest has a carousel value from the
        /// start; AttachToCarousel pushes later values.
        /// </summary>
        private readonly BehaviorSubject<ICarousel> _attachedCarouselObservable;
        private ICarousel AttachedCarousel => _attachedCarouselObservable.Value;
        private ColorPalette _palette;
        /// <summary>
        /// Holds discs built while inactive; on a clearing result it is swapped for a new queue
        /// rather than drained.
        /// </summary>
        private ConcurrentQueue<CarouselDisc> _pendingDiscs = new ConcurrentQueue<CarouselDisc>();

        private ColorPaletteType _selectedPalette;
        public ColorPaletteType SelectedPalette
        {
            get => _selectedPalette;
            set => UpdateProperty(ref _selectedPalette, value);
        }


        private string _widthUnits;
        private string _zLocationUnits;

        private double? _centroidX;
        private double? _centroidY;
        private IBeamDisplayAdapter _beamDisplayAdapter;

        private double? _pixelPitch;
        /// <summary>
        /// Maps each z location to the beam width its last disc was built from, so that repeated
        /// points are skipped; keys and values are compared exactly.
        /// </summary>
        private Dictionary<double, double> _zLocationToBeamWidth= new Dictionary<double, double>();

        /// <summary>
        /// Stays null until the adapter's first FrameChanged, and run results that arrive before
        /// then are dropped.
        /// </summary>
        private FrameDisplay _lastFrame;

        public Func<double, double> TranslateZDistanceFunc
        {
            get { return value => value; }
        }

        public Func<double, double> TranslateWidthFunc
        {
            get { return value => value; }
        }

        /// <summary>
        /// The getter reads the translator's units, not _widthUnits; the setter only stores the
        /// value and raises the change.
        /// </summary>
        public string BeamWidthUnits
        {
            get { return _widthTranslator.Units; }
            set { UpdateProperty(ref _widthUnits, value); }
        }

        public string ZLocationUnits
        {
            get { return _zTranslator.Units; }
            set { UpdateProperty(ref _zLocationUnits, value); }
        }

        public BeamDisplay3DViewModel(IBeamDisplayAdapter beamDisplayAdapter, IBeamDisplaySettings beamDisplaySettings, IResultsProvider resultsProvider)
        {
            if (beamDisplaySettings == null)
            {
                throw new ArgumentNullException(nameof(beamDisplaySettings));
            }

            if (resultsProvider == null)
            {
                throw new ArgumentNullException(nameof(resultsProvider));
            }

            _beamDisplayAdapter = beamDisplayAdapter ?? throw new ArgumentNullException(nameof(beamDisplayAdapter));
            _beamDisplayAdapter
                .Subscribe()
                .DisposeWith(this);

            _beamDisplayAdapter.FrameChanged
                .Subscribe(x => _lastFrame = x)
                .DisposeWith(this);

            // Created before the activity pipeline below, which combines this subject with the two
            // view properties.
            _attachedCarouselObservable = new BehaviorSubject<ICarousel>(null).DisposeWith(this);

            // Both translators must exist before the unit properties are assigned just below,
            // because those getters read from them.
            _zTranslator = resultsProvider.GetTranslator<IDistanceTranslator>(ResultTranslatorInterfaces.Distance.ToString());
            _widthTranslator = resultsProvider.GetTranslator<EvsaLix.Results.Translation.ILengthTranslator>(ResultTranslatorInterfaces.Length.ToString());

            ZLocationUnits = _zTranslator.Units;
            BeamWidthUnits = _widthTranslator.Units;

            // Centroid and pixel pitch listeners are set up before the run listener, so their
            // caches are subscribed before any run points are handled.
            SubscribeResultListeners(resultsProvider);

            HookIntoRunResult(resultsProvider);

            // The view model is active only while it is visible, not minimized and attached to a
            // carousel, and the combined stream emits only once all three inputs have a value.
            this.WhenAnyValue(x => x.IsVisible)
                .StartWith(IsVisible) // Need to start with IsVisible here so that the the CombineLatest gets all the properties it needs.
                .CombineLatest(
                    this.WhenAnyValue(x => x.IsMinimized).StartWith(IsMinimized),
                    _attachedCarouselObservable,
                    (visible, minimized, carousel) => visible && !minimized && carousel != null)
                .ObserveOnTaskScheduler() // Since this is observing two different property changes, and we aren't waiting on a task, make sure we are on the right thread.
                .Subscribe(active =>
                {
                    _active = active;

                    // On becoming active, all queued discs are handed over in one AddDiscs call
                    // with an empty completion callback.
                    if (active && !_pendingDiscs.IsEmpty)
                    {
                        AttachedCarousel.AddDiscs(_pendingDiscs.DequeueExisting(), _ => { });
                    }
                })
                .DisposeWith(this);


            // StartWith pushes the current settings palette immediately, and later setting changes
            // flow into SelectedPalette.
            beamDisplaySettings.ColorPaletteTypeChange
                .StartWith(beamDisplaySettings.ColorPaletteType)
                .Subscribe(palette => SelectedPalette = palette)
                .DisposeWith(this);


            // Carries local palette selections back into the settings, so the two stay in step in
            // both directions.
            this.WhenAnyValue(x => x.SelectedPalette)
                .Subscribe(beamDisplaySettings.ChangeColorPalette)
                .DisposeWith(this);
        }

        private void HookIntoRunResult(IResultsProvider resultsProvider)
        {
            // OValueChange is object-typed; any value that is not a List<CausticDataPoint> becomes
            // null and is handled as a clear.
            var runResult = resultsProvider.GetListener(new ResultValueIdentifier("BPRun"))
                .DisposeWith(this);

            runResult.OValueChange
                .Select(x => x as List<CausticDataPoint>)
                .Subscribe(c =>
                {
                    if (c == null || c.Count == 0)
                    {
                        // Clearing the map means the next non-empty run rebuilds a disc for every
                        // point.
                        _zLocationToBeamWidth.Clear();
                        _pendingDiscs = new ConcurrentQueue<CarouselDisc>();
                        AttachedCarousel?.ClearDiscs();
                        return;
                    }

                    // Points are not recorded in the map here, so a later run after a frame has
                    // arrived still builds their discs.
                    if (_lastFrame == null)
                    {
                        return;
                    }

                    var dataPoints = c.ToList();

                    foreach (var point in dataPoints)
                    {
                        // Example: after a run of (z=10, w=2) and (z=20, w=3), a run of (z=10,
                        // w=2) and (z=20, w=3.5) calls AddDisc only for z=20, adding another disc
                        // there.
                        if (!_zLocationToBeamWidth.ContainsKey(point.ZLocation) || _zLocationToBeamWidth[point.ZLocation] != point.BeamWidth)
                        {
                            AddDisc(_lastFrame, point.ZLocation, point.BeamWidth);
                            _zLocationToBeamWidth[point.ZLocation] = point.BeamWidth;
                        }
                    }
                })
                .DisposeWith(this);

            runResult.Enable();
        }

        private void SubscribeResultListeners(IResultsProvider resultsProvider)
        {
            // Each listener is seeded with its current value through StartWith before Enable, so
            // the cache holds whatever value already exists.
            var centroidXResult = resultsProvider.GetListener(new ResultValueIdentifier(ResultNames.CentroidX)).DisposeWith(this);
            centroidXResult.ValueChange.StartWith(centroidXResult.Value)
                .Subscribe(x => _centroidX = x);
            centroidXResult.Enable();

            var centroidYResult = resultsProvider.GetListener(new ResultValueIdentifier(ResultNames.CentroidY)).DisposeWith(this);
            centroidYResult.ValueChange.StartWith(centroidYResult.Value)
                .Subscribe(x => _centroidY = x);
            centroidYResult.Enable();

            var pixelPitchResult = resultsProvider.GetListener(new ResultValueIdentifier(ResultNames.PixelPitch)).DisposeWith(this);
            pixelPitchResult.ValueChange.StartWith(pixelPitchResult.Value)
                .Subscribe(x => _pixelPitch = x);
            pixelPitchResult.Enable();
        }

        /// <summary>
        /// Pushing null makes the view model inactive, so later discs are queued.
        /// </summary>
        public void AttachToCarousel(ICarousel carousel)
        {
            _attachedCarouselObservable.OnNext(carousel);
        }

        /// <summary>
        /// Rebuilds the palette only when its type or offset differs from the cached one, over a
        /// value range from 0 to int.MaxValue.
        /// </summary>
        internal void ValidatePalette(int colorPaletteOffset)
        {
            if (_palette == null || _palette.Type != _selectedPalette || _palette.Offset != colorPaletteOffset)
            {
                _palette = new ColorPalette(_selectedPalette, minValue: 0, maxValue: int.MaxValue, offset: colorPaletteOffset);
            }
        }

        private void AddDisc(FrameDisplay lastFrame, double zLocation, double beamWidth)
        {
            var disc = new CarouselDisc();
            // Beam width is divided by pixel pitch to get pixels, and z location is scaled down by
            // 1000; pixel pitch and both centroid values must already have arrived, because
            // Nullable.Value throws when no value is present.
            FillDisc(disc, lastFrame.GetData(), lastFrame.Width, lastFrame.Height, beamWidth / _pixelPitch.Value, beamWidth / _pixelPitch.Value, _centroidX.Value, _centroidY.Value, zLocation / 1000, lastFrame.Offset);

            // Delivery happens immediately only when active and attached; otherwise the disc waits
            // for the next activation.
            if (_active && AttachedCarousel != null)
            {
                AttachedCarousel.AddDiscs(new[] { disc }, _ => { });
            }
            else
            {
                _pendingDiscs.Enqueue(disc);
            }
        }

        /// <summary>
        /// Fills the disc with a square grid of samples of the frame around the centroid (frame
        /// pixels), reaching DISC_RADIUS_PER_BEAM_WIDTH beam widths out on each side. Beams up to
        /// SAMPLE_EVERY_PIXEL_BEAM_WIDTH pixels wide are sampled at every pixel, wider ones at that
        /// many samples per beam width. Each sample keeps its pixel value and takes its colour from
        /// the palette; samples outside the frame read as zero intensity. The disc is round: inside
        /// BEGIN_ALPHA_GRADIENT_AT of the radius a sample is opaque, from there to the rim its alpha
        /// falls to MIN_ALPHA_VALUE, and beyond the rim it is transparent.
        /// </summary>
        private void FillDisc(CarouselDisc disc, int[] data, int frameWidth, int frameHeight, double discWidth, double discHeight,
            double centerX, double centerY, double zLocation, int offset)
        {
            ValidatePalette(offset);
            var colors = _palette.GetColors();

            // Example: a 30 px beam gives a radius of 20.01 px and step 1, so verticesWidth =
            // floor(40.02) + 1 = 41; a 300 px beam gives a radius of 200.1 px and step 3, so
            // floor(400.2 / 3) + 1 = 134.
            var radiusX = Math.Max(discWidth * DISC_RADIUS_PER_BEAM_WIDTH, 1);
            var radiusY = Math.Max(discHeight * DISC_RADIUS_PER_BEAM_WIDTH, 1);
            var step = Math.Max(1.0, Math.Max(discWidth, discHeight) / SAMPLE_EVERY_PIXEL_BEAM_WIDTH);

            var verticesWidth = (int)Math.Floor(2 * radiusX / step) + 1;
            var verticesHeight = (int)Math.Floor(2 * radiusY / step) + 1;
            var left = centerX - radiusX;
            var top = centerY - radiusY;
            var vertices = new CarouselDiscVertex[verticesWidth * verticesHeight];

            var i = 0;
            for (var row = 0; row < verticesHeight; row++)
            {
                var y = top + row * step;
                // Sample positions are fractional frame coordinates and are rounded to the nearest
                // pixel for lookup.
                var pixelY = (int)Math.Round(y);

                for (var column = 0; column < verticesWidth; column++)
                {
                    var x = left + column * step;
                    var pixelX = (int)Math.Round(x);
                    // The index can be negative or past the end here, and the bounds test below
                    // rejects it before data is read; the data.Length check also covers a buffer
                    // shorter than width × height.
                    var index = pixelY * frameWidth + pixelX;

                    // Using offset for samples outside the frame makes value − offset equal 0 at
                    // the palette lookup.
                    var value = pixelX >= 0 && pixelX < frameWidth && pixelY >= 0 && pixelY < frameHeight && index < data.Length
                        ? data[index]
                        : offset;
                    var entry = colors[_palette.GetColorIndex((double)value - offset)];

                    // Normalises each axis by its own radius, so the rim lies at radius 1 even
                    // when the disc is elliptical.
                    var dx = (x - centerX) / radiusX;
                    var dy = (y - centerY) / radiusY;
                    var radius = Math.Sqrt(dx * dx + dy * dy);
                    double alpha;
                    if (radius <= BEGIN_ALPHA_GRADIENT_AT)
                    {
                        alpha = 255;
                    }
                    else if (radius <= 1)
                    {
                        // Example: at radius 0.95, alpha = 255 − (0.05 / 0.1) × 100 = 205.
                        alpha = 255 - (radius - BEGIN_ALPHA_GRADIENT_AT) / (1 - BEGIN_ALPHA_GRADIENT_AT) * (255 - MIN_ALPHA_VALUE);
                    }
                    else
                    {
                        alpha = 0;
                    }

                    // The vertex keeps the unrounded sample position and the raw frame value,
                    // while its colour uses the alpha computed above.
                    vertices[i++] = new CarouselDiscVertex(x, y, value,
                        System.Windows.Media.Color.FromArgb((byte)Math.Round(alpha), entry.Red, entry.Green, entry.Blue));
                }
            }

            disc.VerticesWidth = verticesWidth;
            disc.VerticesHeight = verticesHeight;
            disc.Vertices = vertices;
            disc.MinX = left;
            // The bounds are the last sample positions, so they can stop short of the radius; for
            // the 300 px example, MaxX = left + 133 × 3 = left + 399, not left + 400.2.
            disc.MaxX = left + (verticesWidth - 1) * step;
            disc.MinY = top;
            disc.MaxY = top + (verticesHeight - 1) * step;
            disc.ZLocation = zLocation;
            disc.SubtractionOffset = offset;
        }
    }
}
