/*
 * Holds the view model behind a caustic chart, which plots beam width against Z location alongside
 * fitted curve points and a damage limit. Result listeners push measured points, fitted points and
 * the current Z location into the model. Run manager, data source, curve-fit and damage calculator
 * callbacks adjust the cursor, whether frame selection is allowed, and the danger band. Choosing a
 * point passes its Z location to the caustic data manager, except while images are playing. Chart
 * bounds are recomputed from each new set of measured points, and the view can be exported to a
 * bitmap through an exporter it attaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Images;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeek.UI.Properties;
using BeamPeekCommon.Routers;
using ReactiveUI;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Results;
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Common.Routers;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.ResultEngine;
// ReSharper disable UseNameofExpression
#pragma warning disable 618

namespace BeamPeek.UI.ViewModels
{
    using System.Reactive.Linq;
    using CausticDataPoint = BeamPeek.Interfaces.ResultEngine.CausticDataPoint;


    /// <summary>
    /// Implements IVisibleAware through IsVisible and VisibleChange, which lets ExportDisplay
    /// briefly show a hidden chart.
    /// </summary>
    public class CausticDisplayViewModel : ViewModelBase, IVisibleAware
    {
        /// <summary>
        /// Starting half-range of the width axis, so the value bounds begin at -300 and 300.
        /// </summary>
        private const double DefaultWidthBounds = 300.0;
        private string _causticAxisTitle;
        private double _valueBoundaryMin;
        private double _valueBoundaryMax;
        private bool _isFloating;
        private string _distanceAxisTitle;
        private bool _isWorkspaceVisible;
        /// <summary>
        /// Offset applied to the damage Z limit when the argument axis minimum is reset by
        /// ZLimitChanged.
        /// </summary>
        private const int DANGERMARGIN = -5;
        private CausticPoint _selectedPoint;

        public CausticDisplayViewModel(ICausticDataManager causticDataManager,
                                       IBeamPeekRunManager runManager,
                                       IResultsProvider resultsProvider,
                                       ISourceStartStop sst,
                                       IBPCurveFitNotifier fitNotifier,
                                       IDamageCalculator damageCalculator, 
                                       ZLocationStepViewModel zLocationStepViewModel)
        {
            // The first four dependencies are checked for null, while the fit notifier and results
            // provider are used as given.
            _causticDataManager = causticDataManager ?? throw new InvalidOperationException("CausticDisplayViewModel failed to get ICausticDataManager from container");
            _runManager = runManager ?? throw new InvalidOperationException("CausticDisplayViewModel  failed to get IBeamPeekRunManager from container");
            _sst = sst ?? throw new InvalidOperationException("CausticDisplayViewModel failed to get ISourceStartStop from container");
            _damageCalculator = damageCalculator ?? throw new InvalidOperationException("CausticDisplayViewModel failed to get IDamageCalculator");
            _fitNotifier = fitNotifier;

            CausticAxisTitle = Resources.CausticDisplayX_AxisTitle;
            DistanceAxisTitle = Resources.CausticDisplayY_AxisTitle;
            _valueBoundaryMin = -300.0;
            _valueBoundaryMax = DefaultWidthBounds;
            // Requested result for fit points, stored here and not read again in this class.
            _fitPointsResult = resultsProvider.GetResult(new ResultValueIdentifier("fitPoints", ApertureName.Full), true);
            // Sets the initial state here because the callbacks hooked below only update it when
            // they fire.
            AllowFrameSelection = _runManager.Status != RunStatus.ImagesPlaying;

            // Selecting a point passes its Z location to the caustic data manager on the task
            // scheduler, unless images are playing; clearing the selection is ignored.
            this.WhenAnyValue(x => x.SelectedPoint)
                .Where(sb => sb != null)
                .ObserveOnTaskScheduler()
                .Subscribe(sb =>
                    {
                        if (runManager.Status != RunStatus.ImagesPlaying)
                        {
                            SetSelectedFrame(sb.ZLocation);
                        }
                    })
                .DisposeWith(this);

            // Hooks are installed in order, and SetDefaultDamageBand runs after the damage
            // calculator refresh so MaxDanger starts from the current Z limit.
            HookIntoRunManager();
            HookIntoRunResult(resultsProvider);
            HookIntoDataSource(sst);
            HookIntoCurveFitNotifier();
            HookIntoDamageCalculator();
            SetDefaultDamageBand();

            // Mirrors the step view model's Z location into NextZLocation; the subscription is
            // held only in this local.
            var disposable =
                zLocationStepViewModel.WhenAnyValue(x => x.ZLocation).Subscribe(x =>
                    {
                        NextZLocation = x;
                    });
        }

        private void SetDefaultDamageBand()
        {
            // Takes the danger band edge straight from the calculator's current Z limit.
            MaxDanger = _damageCalculator.ZLimit;
        }

        /// <summary>
        /// Measured points shown on the chart; HookIntoRunResult replaces the whole list, while
        /// AddCaustic appends to it.
        /// </summary>
        IList<CausticPoint> _causticPoints = new List<CausticPoint>();

        public CausticPoint SelectedPoint
        {
            get => _selectedPoint;
            set => UpdateProperty(ref _selectedPoint, value);
        }

        public bool IsWorkspaceVisible
        {
            get => _isWorkspaceVisible;
            set => UpdateProperty(ref _isWorkspaceVisible, value);
        }

        /// <summary>
        /// The points on the caustic from Z0 to ZEnd
        /// </summary>
        IList<CausticPoint> _fitPoints = new List<CausticPoint>();


        #region Distances
        private ICausticDataManager _causticDataManager;
        private IBeamPeekRunManager _runManager;
        private ISourceStartStop _sst;
        private IBPCurveFitNotifier _fitNotifier;
        public IList<CausticPoint> FitPoints
        {
            get => _fitPoints;
            private set => UpdateProperty(ref _fitPoints, value);
        }

        // We do not need access to the measured data so we can test the viewmodel
        public IList<CausticPoint> CausticPoints
        {
            get => _causticPoints;
            private set => UpdateProperty(ref _causticPoints, value);
        }

        /// <summary>
        /// Appends directly to the current list, so no property change is raised for CausticPoints
        /// itself.
        /// </summary>
        public void AddCaustic(double z, double width)
        {
            CausticPoints.Add(new CausticPoint(width, z, false));
        }

        public string CausticAxisTitle
        {
            get => _causticAxisTitle;
            set => UpdateProperty(ref _causticAxisTitle, value);
        }

        public double ValueBoundaryMin
        {
            get => _valueBoundaryMin;
            set => UpdateProperty(ref _valueBoundaryMin, value);
        }

        public double ValueBoundaryMax
        {
            get => _valueBoundaryMax;
            set => UpdateProperty(ref _valueBoundaryMax, value);
        }

        private bool _isVisible;
        private static bool _allowFrameSelection;
        private double _argumentBoundaryMin = -10.0;
        private double _argumentBoundaryMax = 10.0;
        /// <summary>
        /// Default cursor position until the step view model's first value arrives.
        /// </summary>
        private double _nextZLocation = 40.0;
        private bool _showCursor = true;

        public double NextZLocation
        {
            get => _nextZLocation;
            set => UpdateProperty(ref _nextZLocation, value);
        }

        public bool ShowCursor
        {
            get => _showCursor;
            set => UpdateProperty(ref _showCursor, value);
        }
        #endregion

        public string DistanceAxisTitle
        {
            get => _distanceAxisTitle;
            set => UpdateProperty(ref _distanceAxisTitle, value);
        }

        public double ArgumentBoundaryMin
        {
            get => _argumentBoundaryMin;
            set => UpdateProperty(ref _argumentBoundaryMin, value);
        }

        public double ArgumentBoundaryMax
        {
            get => _argumentBoundaryMax;
            set => UpdateProperty(ref _argumentBoundaryMax, value);
        }

        /// <summary>
        /// Backed by a static field, so the value is shared by every instance of this view model.
        /// </summary>
        public bool AllowFrameSelection
        {
            get => _allowFrameSelection;
            private set => UpdateProperty(ref _allowFrameSelection, value);
        }

        public double MaxDanger
        {
            get => _maxDanger;
            private set => UpdateProperty(ref _maxDanger, value);
        }

        /// <summary>
        /// Emits the current IsVisible value and then each later change.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Skipping equal values keeps a property change from being raised when nothing
                // changed.
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                NotifyOfPropertyChange();
            }
        }

        #region Private Methods

        /// <summary>
        /// Listener for the "BPRun" result, which carries the measured beam widths.
        /// </summary>
        protected IResultListener _causticListener; 
        protected IList<CausticDataPoint> _beamWidths;
        private IResult _fitPointsResult;
        private IResultListener _zLocationListener;
        private IResultListener _fitListener;
        private IImageExportable _displayExporter;
        private IDamageCalculator _damageCalculator;
        private double _maxDanger;

        /// <summary>
        /// The handler is attached before EventRefresh, so any status event raised during the
        /// refresh also reaches UpdateAllowPointSelection.
        /// </summary>
        private void HookIntoDataSource(ISourceStartStop sst)
        {
            var router = new SourceStartStopChangeRouter();
            sst.AddCallback(router);
            router.SourceStatusChange += (s) => UpdateAllowPointSelection();
            sst.EventRefresh(router);
        }


        private void HookIntoRunResult(IResultsProvider resultsProvider)
        {
            // Each listener is disposed with this view model and is only enabled after its
            // subscription is set up.
            _causticListener = resultsProvider.GetListener(new ResultValueIdentifier("BPRun", ApertureName.Full), false).DisposeWith(this);
            // A value that is not a CausticDataPoint list becomes an empty list, and the
            // listener's current value is emitted first, which may be null and then clears the
            // chart.
            _causticListener.OValueChange
                .Select(o => o as IList<CausticDataPoint> ?? new List<CausticDataPoint>())
                .StartWith(_causticListener.OValue as IList<CausticDataPoint>)
                .Synchronize()
                .Subscribe(c =>
                    {
                        // A null value clears the points without touching the chart bounds; an
                        // empty list also reaches UpdateChartBounds, which then only resets the
                        // danger band.
                        if (c == null)
                        {
                            CausticPoints = new List<CausticPoint>();
                        }
                        else
                        {
                            _beamWidths = c;

                            IList<CausticPoint> causticPoints = new List<CausticPoint>(); 
                            foreach (var causticDataPoint in _beamWidths)
                            {
                                // Measured Z is divided by 1000, so 25000 becomes 25, while fit
                                // points further down are used unscaled.
                                causticPoints.Add(new CausticPoint(causticDataPoint.BeamWidth, causticDataPoint.ZLocation / 1000.0, false));
                            }
                            CausticPoints = causticPoints;
                            UpdateChartBounds();
                        }
                    })
                .DisposeWith(this);

            _causticListener.Enable();
            _zLocationListener = resultsProvider.GetListener(new ResultValueIdentifier("zlocation", ApertureName.Full), false).DisposeWith(this);
            // Z location updates run on the UI scheduler; a null value clears the selection, and
            // while images play the selection is left as it is.
            _zLocationListener.ValueChange.ObserveOnUIScheduler()
                .Select(o => (double?)o)
                .Synchronize()
                .Subscribe(c =>
                    {
                        if (!c.HasValue)
                        {
                            SelectedPoint = null;
                            return;
                        }

                        if (_runManager.Status != RunStatus.ImagesPlaying)
                        {
                            SelectedPointAt(c.Value);
                        }
                    })
                .DisposeWith(this);
            _zLocationListener.Enable();

            _fitListener = resultsProvider.GetListener(new ResultValueIdentifier("fitPoints", ApertureName.Full), false).DisposeWith(this);
            // Starts with an empty list so FitPoints is published once before any fit arrives, and
            // any value that is not a list yields an empty curve.
            _fitListener.OValueChange.StartWith(new List<CausticPoint>())
                .Subscribe(o =>
                    {
                        var result = new List<CausticPoint>();
                        var points = o as IList<CausticDataPoint> ?? new List<CausticDataPoint>();
                        foreach (var sd in points)
                        {
                            result.Add(new CausticPoint(sd.BeamWidth, sd.ZLocation, false));
                        }

                        FitPoints = result;
                    });
            _fitListener.Enable();
        }

        /// <summary>
        /// Throws if the run manager does not accept the callback, leaving the view model
        /// unconstructed.
        /// </summary>
        private void HookIntoRunManager()
        {
            // Monitoring for run status changes as that might just happened whilst we are looking at caustic stuff.
            var router = new BeamPeekRunManagerRouter();
            router.RunStatusChange += RunStatusChanged;
            var r = _runManager.AddCallback(router);
            if (!r)
                throw new InvalidOperationException("Couldn't add callback to IRunManagerChange");
        }

        private void HookIntoCurveFitNotifier()
        {
            var router = new FitAvailableRouter();
            router.FitAvailableChange += (e) =>
            {
                // Only clears the fitted curve when a fit becomes unavailable; new points arrive
                // through the fitPoints listener.
                if (!_fitNotifier.IsAvailable)
                    FitPoints = new List<CausticPoint>();
            };
            var r = _fitNotifier.AddCallback(router);
            if (!r)
                throw new InvalidOperationException("Couldn't add callback to IBPCurveFitAvailable");
        }

        private void HookIntoDamageCalculator()
        {
            var router = new DamageCalculatorRouter();
            router.ZLimitChanged += ZLimitChanged;
            var r = _damageCalculator.AddCallback(router);
            if (!r)
                throw new InvalidOperationException("Couldn't add callback to IDamageCalculatorChange");
            // Refresh is requested after registration so the current Z limit can be delivered to
            // ZLimitChanged.
            _damageCalculator.EventRefresh(router);
        }

        private void ZLimitChanged(object sender)
        {
            // The sender only has to be a damage calculator; the limit is read from the injected
            // instance.
            if (!(sender is IDamageCalculator damageCalculator))
            {
                throw new InvalidOperationException("Incorrect object fired z limit changed event");
            }
            
            MaxDanger = _damageCalculator.ZLimit;
            // Pulls the argument axis minimum to 5 below the limit, so a limit of 12 gives a
            // minimum of 7.
            ArgumentBoundaryMin = MaxDanger + DANGERMARGIN;
        }

        private void RunStatusChanged(object sender)
        {
            if (!(sender is IBeamPeekRunManager runManager))
                throw new InvalidOperationException("Incorrect object fired run manager event");

            // While images play, the danger band is reset to the current limit and the cursor is
            // shown; otherwise the cursor is hidden.
            if (runManager.Status == RunStatus.ImagesPlaying)
            {
                SetDefaultDamageBand();
                ShowCursor = true;
            }
            else
            {
                ShowCursor = false;
            }

            // Cannot allow file selection before profiling available as it will break profiler source
            UpdateAllowPointSelection();
        }

        private void UpdateAllowPointSelection()
        {
            // Frame selection requires both that images are not playing and that the data source
            // is not stopped.
            AllowFrameSelection = _runManager.Status != RunStatus.ImagesPlaying && _sst.Status != DataSourceStatus.Stopped;
        }

        /// <summary>
        /// Matches by exact double equality against the scaled Z locations, so a value with no
        /// exact match leaves the current selection unchanged.
        /// </summary>
        private void SelectedPointAt(double? zLocation)
        {
            // Returning early for the already selected Z avoids setting SelectedPoint again.
            if (SelectedPoint != null 
                && SelectedPoint.ZLocation == zLocation)
            {
                return;
            }

            foreach (var causticPoint in CausticPoints)
            {
                if (causticPoint.ZLocation == zLocation)
                {
                    SelectedPoint = causticPoint;
                    return;
                }
            }
        }

        private void SetSelectedFrame(double zLocation)
        {
            _causticDataManager.SelectCausticData(zLocation);
        }

        /// <summary>
        /// Fits the chart to the measured points: the Z range is widened to include the danger
        /// limit and padded by 10%, and the width axis is only ever expanded.
        /// </summary>
        private void UpdateChartBounds()
        {
            if (CausticPoints.Count == 0)
            {
                SetDefaultDamageBand();
                return;
            }

            var zMin = double.MaxValue;
            var zMax = double.MinValue;
            var wMax = double.MinValue;
            // The loop count comes from CausticPoints but the elements are read through the
            // backing field, which is the same list.
            for (var i = 0; i < CausticPoints.Count; i++)
            {
                zMin = Math.Min(_causticPoints[i].ZLocation, zMin);
                zMax = Math.Max(_causticPoints[i].ZLocation, zMax);
                wMax = Math.Max(_causticPoints[i].Width, wMax);
            }


            // Previously maxDanger from a changed ZLimit was not causing the charts to update if the min/max values did not change
            MaxDanger = _damageCalculator.ZLimit;


            // Example: points from 10 to 30 with a limit of 5 give zMin 5, zMargin 2.5, and axis
            // bounds of 2.5 to 32.5.
            if (MaxDanger < zMin)
            {
                zMin = MaxDanger;
            }

            var zMargin = ((zMax - zMin) * 0.1);
            // Padding is 10% of the full width span, so a maximum width of 100 gives vMargin 20
            // and required bounds of -120 and 120.
            var vMargin = ((wMax * 2) * 0.1);

            ArgumentBoundaryMin = zMin - zMargin;
            ArgumentBoundaryMax = zMax + zMargin;

            // The bounds only move outward, so with the starting plus or minus 300 a maximum width
            // of 100 changes nothing.
            if (ValueBoundaryMin > -wMax - vMargin)
            {
                ValueBoundaryMin = -wMax - vMargin;
            }

            if (ValueBoundaryMax < wMax + vMargin)
            {
                ValueBoundaryMax = wMax + vMargin;
            }
        }
        #endregion

        #region Export Logic

        /// <summary>
        /// Returns null if no exporter is attached within ten seconds.
        /// </summary>
        public async Task<BitmapSource> ExportDisplay(DisplayExportOptions options)
        {
            var hide = false;
            try
            {
                // A hidden chart is shown for the export and hidden again in the finally block, so
                // it is restored even when the export throws or times out.
                if (!IsVisible)
                {
                    // Stealth
                    hide = true;
                    IsVisible = true;
                }

                // Wait for export display to loaded
                // (await!) as this can be long (The edge of charts can flicker if you don't wait)
                await AsyncSpinWait.SpinUntil(() =>
                                                  _displayExporter != null,
                                              timeout: TimeSpan.FromSeconds(10));

                if (_displayExporter == null)
                {
                    return null;
                }

                // IsFloating is set before exporting and is not reset here.
                IsFloating = true;
                var result = await _displayExporter.ExportImage(options).ConfigureAwait(false);
                return result;
            }
            finally
            {
                if (hide)
                {
                    IsVisible = false;
                }
            }
        }

        public bool IsFloating
        {
            get => _isFloating;
            set => UpdateProperty(ref _isFloating, value);
        }



        /// <summary>
        /// Called by the view to supply the exporter that ExportDisplay waits for.
        /// </summary>
        public void AttachExportable(IImageExportable imageExporter)
        {
            _displayExporter = imageExporter;
        }
        #endregion
    }

    /// <summary>
    /// One chart point, with Width and ZLocation fixed at construction and only IsSelected
    /// settable.
    /// </summary>
    public class CausticPoint : ViewModelBase
    {
        public CausticPoint(double width, double zLocation, bool isSelected)
        {
            Width = width;
            ZLocation = zLocation;
            IsSelected = isSelected;
        }

        public double Width { get; }
        public double ZLocation { get; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// The bounds are half the width on either side of zero, so a width of 8 gives 4 and -4.
        /// </summary>
        public double LeftBound => Width / 2.0;
        public double RightBound => -1.0 * Width / 2.0;
    }
}
