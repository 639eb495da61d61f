/*
 * Links positional-stability results to the beam display, updating the frame image, an elliptical
 * auto-aperture and an integer Peak from live result listeners. AddSubscriptions creates seven
 * full-aperture listeners, puts them in one CompositeDisposable and enables them. It also
 * refreshes frame, aperture and peak each time the inherited ProcessingFinished stream fires. Load
 * and Reset refresh the same three outputs by hand after the data file builder or settings manager
 * has run. The listener fields are null until the first AddSubscriptions call, so the Safe* and
 * UpdatePeak helpers fall back to 0 or a null frame.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using EvsaLix.Extensions;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Results;
using EvsaLix.UI;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Results;
using Fenreria.UI.Client.BeamDisplay;

namespace Fenreria.UI.Client.PositionalStability
{
    public class PositionalStabilityAdapter : CommonBeamDisplayAdapter, IPositionalStabilityAdapter
    {
        private readonly IPositionalStabilityDataFileBuilder _dataFileBuilder;
        private readonly ITranslateResults _degreeTranslator;
        private readonly IManageProgrammableSettings _programmableSettingsManager;
        /// <summary>
        /// Each listener field is assigned in AddSubscriptions and released when _subscriptions is
        /// disposed.
        /// </summary>
        private IResultListener _centroidXMean;
        private readonly IXCoordTranslator _centroidXTranslator;
        private IResultListener _centroidYMean;
        private readonly IYCoordTranslator _centroidYTranslator;
        private IResultListener _frameResult;
        private IResultListener _orientationResult;
        private IResultListener _peakResult;
        /// <summary>
        /// Holds the listeners and the ProcessingFinished subscription so they can all be released
        /// in one call.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private IResultListener _widthXResult;
        private IResultListener _widthYResult;

        public PositionalStabilityAdapter(ICursor cursor, IResultsProvider resultsProvider,
            IManageProgrammableSettings programmableSettingsManager, IPositionalStabilityDataFileBuilder dataFileBuilder)
            : base(cursor, resultsProvider)
        {
            _programmableSettingsManager = programmableSettingsManager ?? throw new ArgumentNullException("programmableSettingsManager");
            _dataFileBuilder = dataFileBuilder ?? throw new ArgumentNullException("dataFileBuilder");

            // The translators are fetched once and kept for the adapter's life. The X and Y keys
            // join the coordinate interface name and the displayed centroid-mean result name with
            // a dot.
            _degreeTranslator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.DegreesTranslator.ToString());
            _centroidXTranslator = resultsProvider.GetTranslator<IXCoordTranslator>(
                    $"{ResultTranslatorInterfaces.XCoordinate}.{PositionalStabilityResultNames.PositionalStabilityCentroidMeanXDisplayed}");
            _centroidYTranslator = resultsProvider.GetTranslator<IYCoordTranslator>(
                    $"{ResultTranslatorInterfaces.YCoordinate}.{PositionalStabilityResultNames.PositionalStabilityCentroidMeanYDisplayed}");
        }

        /// <summary>
        /// The builder reads the stream first, and then the three outputs are rebuilt from whatever
        /// the listeners now hold. Before any subscription these are Peak 0, a null frame and an
        /// aperture built from zeros.
        /// </summary>
        public void Load(Stream stream)
        {
            _dataFileBuilder.ReadData(stream);
            UpdatePeak();
            SafeUpdateFrame();
            SafeUpdateAperture();
        }

        public void Reset()
        {
            // Reset does nothing while unsubscribed, so no settings are added for a display that
            // is not listening.
            if (IsSubscribed == false)
                return;

            _programmableSettingsManager.AddSettings(ProgrammableCalculationNames.PositionalStability.ToString());
            UpdatePeak();
            SafeUpdateFrame();
            SafeUpdateAperture();
        }

        public void Save(Stream stream)
        {
            // Writing is left entirely to the data file builder; no listener state is written
            // here.
            _dataFileBuilder.WriteData(stream);
        }

        /// <summary>
        /// Set only by UpdatePeak. It is 0 until a peak listener exists and reports a value.
        /// </summary>
        public int Peak { get; private set; }

        protected override void AddSubscriptions()
        {
            base.AddSubscriptions();

            // Any composite left by an earlier call is disposed first. This releases the old
            // listeners before the fields are pointed at new ones.
            _subscriptions?.Dispose();
            _subscriptions = new CompositeDisposable();

            _frameResult = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityFrame.ForFullAperture(), false);
            // The lambda reads the field when disposal happens, so it disposes whichever listener
            // the field refers to at that time.
            Disposable.Create(() => _frameResult.Dispose()).DisposeWith(_subscriptions);
            _peakResult = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityPeak.ForFullAperture(), false);
            Disposable.Create(() => _peakResult.Dispose()).DisposeWith(_subscriptions);
            _orientationResult = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityOrientation.ForFullAperture(), false);
            Disposable.Create(() => _orientationResult.Dispose()).DisposeWith(_subscriptions);
            _widthXResult = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityD4SigmaX.ForFullAperture(), false);
            Disposable.Create(() => _widthXResult.Dispose()).DisposeWith(_subscriptions);
            _widthYResult = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityD4SigmaY.ForFullAperture(), false);
            Disposable.Create(() => _widthYResult.Dispose()).DisposeWith(_subscriptions);
            _centroidXMean = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityCentroidMeanX.ForFullAperture(), false);
            Disposable.Create(() => _centroidXMean.Dispose()).DisposeWith(_subscriptions);
            _centroidYMean = ResultsProvider.GetListener(PositionalStabilityResultNames.PositionalStabilityCentroidMeanY.ForFullAperture(), false);
            Disposable.Create(() => _centroidYMean.Dispose()).DisposeWith(_subscriptions);

            // The handler runs frame, then aperture, then peak on every completed processing pass,
            // until _subscriptions is disposed.
            ProcessingFinished.Subscribe(_ =>
                                             {
                                                 SafeUpdateFrame();
                                                 SafeUpdateAperture();
                                                 UpdatePeak();
                                             }).DisposeWith(_subscriptions);

            // The listeners are enabled only after the ProcessingFinished handler is attached.
            _frameResult.Enable();
            _peakResult.Enable();
            _orientationResult.Enable();
            _widthXResult.Enable();
            _widthYResult.Enable();
            _centroidXMean.Enable();
            _centroidYMean.Enable();

            // An immediate refresh shows current values without waiting for the next processing
            // pass. Peak is not refreshed here.
            SafeUpdateFrame();
            SafeUpdateAperture();
        }

        /// <summary>
        /// Units for both axes come from the X translator alone.
        /// </summary>
        protected override string GetCoordinateUnits() => _centroidXTranslator.Units;

        protected override void RemoveSubscriptions()
        {
            base.RemoveSubscriptions();

            // Nulling the composite lets a later AddSubscriptions or RemoveSubscriptions skip the
            // dispose through the null-conditional call.
            _subscriptions?.Dispose();
            _subscriptions = null;
        }

        /// <summary>
        /// Each axis goes through its own translator, so X and Y can be scaled independently.
        /// </summary>
        protected override Point TranslateCoordinate(Point coordinate) =>
            new Point(_centroidXTranslator.Translate(coordinate.X),
                      _centroidYTranslator.Translate(coordinate.Y));

        /// <summary>
        /// The centre is each centroid mean plus 0.5; means of (10, 20) give a centre of (10.5,
        /// 20.5). The size is the two D4Sigma widths. The orientation is converted by the degree
        /// translator and then negated, so a converted 30 becomes -30.
        /// </summary>
        private void SafeUpdateAperture() =>
            UpdateAutoAperture(new Point((_centroidXMean?.Value ?? 0) + 0.5, (_centroidYMean?.Value ?? 0) + 0.5),
                               new Size((_widthXResult?.Value) ?? 0, (_widthYResult?.Value) ?? 0),
                               ApertureShape.Ellipse, -_degreeTranslator.Translate((_orientationResult?.Value) ?? 0));

        /// <summary>
        /// A frame listener that is missing, or whose OValue is not an IFrame, passes null to
        /// UpdateFrame.
        /// </summary>
        private void SafeUpdateFrame() =>
            UpdateFrame(_frameResult?.OValue as IFrame);

        /// <summary>
        /// If Value is a double, Convert.ToInt32 rounds to the nearest integer with ties to even,
        /// so 2.5 gives 2 and 3.5 gives 4. Values outside the int range throw OverflowException.
        /// </summary>
        private void UpdatePeak() =>
            Peak = Convert.ToInt32((_peakResult?.Value) ?? 0);
    }
}
