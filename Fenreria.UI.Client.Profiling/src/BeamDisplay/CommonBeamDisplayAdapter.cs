/*
 * Turns cursor, aperture and frame state from result-engine sources into observable streams and
 * lookups for a beam display. The constructor fetches translators from the results provider and
 * creates router objects whose events call this class's handlers. The routers are attached to
 * their sources only between Subscribe and Unsubscribe, which share a one-slot semaphore. The
 * handlers build overlay objects or read the cursor centre and push the result through subjects.
 * Derived classes publish frames through UpdateFrame, and GetIntensityAtPosition reads one pixel
 * of the latest frame and translates its value and coordinates into display units.
 */
namespace Fenreria.UI.Client.BeamDisplay;

using Shared;
using Shared.Routers.Result_Engine;

using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using Interfaces.ResultEngine;
using Results;
using TreePattern.Interfaces;

using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

// Includes overrides which are only relevant when this adapter is currently subscribed.
// This is done to avoid unnecessary processing when unused.
public abstract class CommonBeamDisplayAdapter : AsyncDisposableBase, IBeamDisplayAdapter
{
    /// <summary>
    /// One-slot semaphore that makes the IsSubscribed check and the add or remove of subscriptions
    /// one step, so concurrent Subscribe and Unsubscribe calls queue instead of registering routers
    /// twice.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Null when no auto aperture was passed in; the router at _autoApertureChangeRouter is null in
    /// the same case, and the manual pair below follows the same rule.
    /// </summary>
    private readonly IAutoAperture? _autoAperture;
    private readonly ISubject<BeamDisplayApertureOverlay> _autoApertureChangedSubject;
    private readonly ApertureChangeRouter? _autoApertureChangeRouter;
    private readonly ICursor _cursor;
    private readonly ISubject<bool> _cursorEnabled;
    private readonly ISubject<Point> _cursorPositionChangedSubject;
    private readonly CursorChangeRouter _cursorRouter;
    private readonly ISubject<FrameDisplay?> _dataChangedSubject;
    private readonly ISubject<int> _dataSubtractionOffsetSubject;
    private readonly ITranslateResults _degreeTranslator;
    private readonly Subject<bool> _isSubscribedChange;
    /// <summary>
    /// One router shared by the x and y translators; any state change it reports makes the adapter
    /// re-read and republish the cursor centre.
    /// </summary>
    private readonly TranslatedResultStateChangeRouter _lengthTranslatorRouter;
    private readonly IManualAperture? _manualAperture;
    private readonly ISubject<BeamDisplayApertureOverlay> _manualApertureChangedSubject;
    private readonly ApertureChangeRouter? _manualApertureChangeRouter;
    private readonly IXCoordTranslator _xTranslator;
    private readonly IYCoordTranslator _yTranslator;

    /// <summary>
    /// The three shorter constructors chain to the four-argument one; the apertures passed in
    /// decide which overlay streams can ever emit.
    /// </summary>
    protected CommonBeamDisplayAdapter(
        ICursor cursor,
        IResultsProvider resultsProvider) : this(cursor, resultsProvider, null, null)
    {
    }

    protected CommonBeamDisplayAdapter(
        ICursor cursor,
        IResultsProvider resultsProvider,
        IAutoAperture autoAperture) : this(cursor, resultsProvider, autoAperture, null)
    {
    }

    protected CommonBeamDisplayAdapter(
        ICursor cursor,
        IResultsProvider resultsProvider,
        IManualAperture manualAperture) : this(cursor, resultsProvider, null, manualAperture)
    {
    }

    /// <summary>
    /// Throws ArgumentNullException for a null cursor or results provider; routers are created and
    /// wired to handlers here but stay detached from their sources until Subscribe.
    /// </summary>
    protected CommonBeamDisplayAdapter(
        ICursor cursor,
        IResultsProvider resultsProvider,
        IAutoAperture? autoAperture,
        IManualAperture? manualAperture)
    {
        // Only this subject is registered through DisposeWith, which ties it to the adapter's
        // disposal.
        _isSubscribedChange = new Subject<bool>().DisposeWith(this);
        ResultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
        _dataChangedSubject = new Subject<FrameDisplay?>();
        _cursorPositionChangedSubject = new Subject<Point>();
        _cursorEnabled = new Subject<bool>();
        _dataSubtractionOffsetSubject = new Subject<int>();
        _manualApertureChangedSubject = new Subject<BeamDisplayApertureOverlay>();
        _autoApertureChangedSubject = new Subject<BeamDisplayApertureOverlay>();

        // The provider's stream is passed through unchanged, so ProcessingFinished does not depend
        // on IsSubscribed.
        ProcessingFinished = resultsProvider.ResultsCalculated;

        _cursor = cursor ?? throw new ArgumentNullException(nameof(cursor));
        _cursorRouter = new CursorChangeRouter();
        _cursorRouter.CursorPositionChange += WhenCursorPositionChanges;
        _cursorRouter.CursorTrackingChange += WhenCursorTrackingChanges;

        // Each translator is looked up once, by the string name of an enum value, and kept for the
        // adapter's lifetime.
        Translator = resultsProvider.GetTranslator<IPETranslator>(ResultTranslatorInterfaces.PETranslator.ToString());
        _xTranslator = resultsProvider.GetTranslator<IXCoordTranslator>(ResultTranslatorInterfaces.XCoordinateTranslator.ToString());
        _yTranslator = resultsProvider.GetTranslator<IYCoordTranslator>(ResultTranslatorInterfaces.YCoordinateTranslator.ToString());
        _degreeTranslator = resultsProvider.GetTranslator<ITranslateResults>(ResultTranslatorInterfaces.DegreesTranslator.ToString());
        _lengthTranslatorRouter = new TranslatedResultStateChangeRouter();
        _lengthTranslatorRouter.StateChange += _ => UpdateCursor();

        // At construction only the x translator is refreshed, and only when it implements
        // ISupportServerChange.
        if (_xTranslator is ISupportServerChange supportServerChange)
        {
            supportServerChange.EventRefresh(_lengthTranslatorRouter);
        }

        // Dimension and shape changes go to the same handler, which rebuilds the whole overlay
        // from the aperture's current values.
        if (autoAperture is not null)
        {
            _autoAperture = autoAperture;
            _autoApertureChangeRouter = new ApertureChangeRouter();
            _autoApertureChangeRouter.DimensionsChange += WhenAutoApertureChanges;
            _autoApertureChangeRouter.ShapeChange += WhenAutoApertureChanges;
        }

        if (manualAperture is not null)
        {
            _manualAperture = manualAperture;
            _manualApertureChangeRouter = new ApertureChangeRouter();
            _manualApertureChangeRouter.DimensionsChange += WhenManualApertureChanges;
            _manualApertureChangeRouter.ShapeChange += WhenManualApertureChanges;
        }
    }

    protected IResultsProvider ResultsProvider { get; }
    public FrameDisplay? CurrentFrame { get; private set; }
    public bool IsSubscribed { get; private set; }
    public IObservable<bool> IsSubscribedChange => _isSubscribedChange;
    public IObservable<FrameDisplay?> FrameChanged => _dataChangedSubject;
    public IObservable<Point> CursorPositionChanged => _cursorPositionChangedSubject;
    public IObservable<BeamDisplayApertureOverlay?> ManualApertureChanged => _manualApertureChangedSubject;
    public IObservable<BeamDisplayApertureOverlay?> AutoApertureChanged => _autoApertureChangedSubject;
    public IObservable<bool> IsCursorEnabledChange => _cursorEnabled;
    public IObservable<Unit> ProcessingFinished { get; }
    public Point CursorPosition { get; private set; }
    public bool IsCursorEnabled { get; private set; }

    /// <summary>
    /// A second call while subscribed returns without adding routers again; IsSubscribedChange
    /// emits true only after AddSubscriptions has run.
    /// </summary>
    public async Task Subscribe()
    {
        using (await _gate.WaitAsyncAsDisposable().ConfigureAwait(false))
        {
            if (IsSubscribed)
            {
                return;
            }

            AddSubscriptions();

            IsSubscribed = true;
            _isSubscribedChange.OnNext(true);
        }
    }

    /// <summary>
    /// Mirrors Subscribe: a call while unsubscribed does nothing, and false is emitted only after
    /// RemoveSubscriptions has run.
    /// </summary>
    public async Task Unsubscribe()
    {
        using (await _gate.WaitAsyncAsDisposable().ConfigureAwait(false))
        {
            if (!IsSubscribed)
            {
                return;
            }

            RemoveSubscriptions();

            IsSubscribed = false;
            _isSubscribedChange.OnNext(false);
        }
    }

    /// <summary>
    /// The interface's synchronous forms block the caller through AsyncHelper.RunSync until the
    /// async version finishes.
    /// </summary>
    void ISubscribable.Unsubscribe()
    {
        // ReSharper disable once AsyncVoidLambda
        AsyncHelper.RunSync(async () => await Unsubscribe().ConfigureAwait(false));
    }

    void ISubscribable.Subscribe()
    {
        // ReSharper disable once AsyncVoidLambda
        AsyncHelper.RunSync(async () => await Subscribe().ConfigureAwait(false));
    }

    /// <summary>
    /// A null value leaves the cursor as it is; CursorPosition is not set here but when
    /// UpdateCursor next runs.
    /// </summary>
    public void OverrideCursorPosition(Point? value)
    {
        if (value is { } nonNullValue)
        {
            _cursor.Center = nonNullValue;
        }
    }

    public void SetCursorTracking(CrosshairTracking tracking)
    {
        _cursor.Tracking = tracking;
    }

    /// <summary>
    /// Returns null until a frame has arrived or when no position is given; otherwise the private
    /// overload does the lookup.
    /// </summary>
    public PositionalIntensity? GetIntensityAtPosition(Point? position)
    {
        if (CurrentFrame is null || position is null)
        {
            return null;
        }

        return GetIntensityAtPosition(CurrentFrame, position.Value);
    }

    /// <summary>
    /// Moves a point by half a pixel between view and data coordinates, for example view (10.5,
    /// 3.5) becomes (10, 3); TranslateToView is its inverse.
    /// </summary>
    public virtual Point TranslateFromView(Point point)
    {
        return new Point(point.X - 0.5, point.Y - 0.5);
    }

    public virtual Point TranslateToView(Point point)
    {
        return new Point(point.X + 0.5, point.Y + 0.5);
    }

    public IPETranslator Translator { get; }

    /// <summary>
    /// The cursor counts as enabled for every tracking mode except Off; senders that are not an
    /// ICursor are ignored.
    /// </summary>
    private void WhenCursorTrackingChanges(object sender)
    {
        if (sender is not ICursor distanceMeasure)
        {
            return;
        }

        IsCursorEnabled = distanceMeasure.Tracking != CrosshairTracking.Off;
        _cursorEnabled.OnNext(IsCursorEnabled);
    }

    // NOTE: Do not await this. This should only be called by the DisposeAsync framework.
    protected override async ValueTask DisposeAsync(bool disposing)
    {
        // Unsubscribe returns early when not subscribed, so disposing an adapter that never
        // subscribed only takes and releases the gate.
        if (disposing)
        {
            // Ideally, this would be put into a scope, BUT, unsubscribing relies on the disposed collection of various subscriptions.
            // ReSharper disable once MethodHasAsyncOverloadWithCancellation
            await Unsubscribe().ConfigureAwait(false);
        }

        await base.DisposeAsync(disposing).ConfigureAwait(false);
    }

    /// <summary>
    /// Overrides must call this base method. Each aperture and then the cursor get AddCallback
    /// followed by EventRefresh with their router; the translators only get AddCallback, and only
    /// when they implement ISupportServerChange.
    /// </summary>
    protected virtual void AddSubscriptions()
    {
        _cursor.AddCallback(_cursorRouter);
        if (_autoAperture is not null)
        {
            _autoAperture.AddCallback(_autoApertureChangeRouter);
            _autoAperture.EventRefresh(_autoApertureChangeRouter);
        }

        if (_manualAperture is not null)
        {
            _manualAperture.AddCallback(_manualApertureChangeRouter);
            _manualAperture.EventRefresh(_manualApertureChangeRouter);
        }

        _cursor.EventRefresh(_cursorRouter);

        (_xTranslator as ISupportServerChange)?.AddCallback(_lengthTranslatorRouter);
        (_yTranslator as ISupportServerChange)?.AddCallback(_lengthTranslatorRouter);
    }

    /// <summary>
    /// The aperture and translator routers are removed through ISupportServerChange casts, so a
    /// source that does not implement it is skipped here.
    /// </summary>
    protected virtual void RemoveSubscriptions()
    {
        _cursor.RemoveCallback(_cursorRouter);
        (_autoAperture as ISupportServerChange)?.RemoveCallback(_autoApertureChangeRouter);
        (_manualAperture as ISupportServerChange)?.RemoveCallback(_manualApertureChangeRouter);
        (_xTranslator as ISupportServerChange)?.RemoveCallback(_lengthTranslatorRouter);
        (_yTranslator as ISupportServerChange)?.RemoveCallback(_lengthTranslatorRouter);
    }

    /// <summary>
    /// The overlay is tagged "auto"; a null rotation is passed through to the overlay when the
    /// aperture has no angle.
    /// </summary>
    protected void UpdateAutoAperture(
        Point center,
        Size size,
        Fenreria.Interfaces.ResultEngine.ApertureShape apertureShape,
        double? rotation)
    {
        _autoApertureChangedSubject.OnNext(
            new BeamDisplayApertureOverlay(
                (BeamDisplayOverlayIdentifier)"auto",
                apertureShape.ToDisplayApertureType(),
                new Point(center.X, center.Y),
                size.Width,
                size.Height)
            { Rotation = rotation });
    }

    /// <summary>
    /// A null frame clears CurrentFrame and publishes an offset of 0 followed by a null frame.
    /// </summary>
    protected void UpdateFrame(Fenreria.Interfaces.IFrame frame)
    {
        CurrentFrame = frame is not null
            ? new FrameDisplay(
                frame.Width,
                frame.Height,
                frame.HasData,
                frame.SubtractionOffset,
                frame.TimeStamp,
                frame.Data)
            : null;

        // The subtraction offset is published before the frame itself.
        _dataSubtractionOffsetSubject.OnNext(frame?.SubtractionOffset ?? 0);
        _dataChangedSubject.OnNext(CurrentFrame);

        // The cursor is republished for every frame only in MaximumMaster tracking; in other modes
        // it is updated through the cursor's own callbacks.
        if (_cursor.Tracking == CrosshairTracking.MaximumMaster)
        {
            UpdateCursor();
        }
    }

    protected void UpdateManualAperture(
        Point center,
        Size size,
        Fenreria.Interfaces.ResultEngine.ApertureShape apertureShape,
        double? rotation)
    {
        _manualApertureChangedSubject.OnNext(
            new BeamDisplayApertureOverlay(
                (BeamDisplayOverlayIdentifier)"manual",
                apertureShape.ToDisplayApertureType(),
                new Point(center.X, center.Y),
                size.Width,
                size.Height)
            { Rotation = rotation });
    }

    /// <summary>
    /// With no frame data or a NaN or infinite coordinate, the result has zero points and null
    /// intensities but still carries both unit strings.
    /// </summary>
    private PositionalIntensity? GetIntensityAtPosition(FrameDisplay? frame, Point position)
    {
        var data = frame?.GetData();
        if (data is null || double.IsNaN(position.Y) || double.IsInfinity(position.Y) || double.IsNaN(position.X) ||
            double.IsInfinity(position.X))
        {
            return new PositionalIntensity(
                new Point(),
                new Point(),
                GetCoordinateUnits(),
                null,
                null,
                Translator.Units);
        }

        // Adding half a pixel and then truncating rounds to the nearest pixel, and clamping keeps
        // the index inside the frame: on a 4×3 frame, (3.7, -2) becomes view (4.2, -1.5), is
        // clamped to (3, 0) and reads index 0*4+3 = 3.
        var viewPoint = TranslateToView(position);

        var y = Math.Min(Math.Max(viewPoint.Y, 0), frame!.Height - 1);
        var x = Math.Min(Math.Max(viewPoint.X, 0), frame.Width - 1);

        // Data is read row by row, so the index is row times width plus column.
        var intensity = data[(int)y * frame.Width + (int)x];
        var peIntensity = Translator.Translate(intensity);

        // Coordinates come from the unclamped position, so the reported position can lie outside
        // the frame while the intensity is that of the nearest edge pixel.
        var translatedPosition = TranslateCoordinate(new Point(position.X, position.Y));
        return new PositionalIntensity(
            position,
            translatedPosition,
            GetCoordinateUnits(),
            intensity,
            peIntensity,
            Translator.Units);
    }

    /// <summary>
    /// X and y are translated separately by their own translators, while the unit string comes from
    /// the x translator alone.
    /// </summary>
    protected virtual Point TranslateCoordinate(Point coordinate)
    {
        return new Point(_xTranslator.Translate(coordinate.X), _yTranslator.Translate(coordinate.Y));
    }

    protected virtual string GetCoordinateUnits()
    {
        return _xTranslator.Units;
    }

    /// <summary>
    /// Reads the centre from the cursor, stores it and publishes the same value.
    /// </summary>
    private void UpdateCursor()
    {
        var distancePoint = _cursor.Center;
        CursorPosition = distancePoint;

        _cursorPositionChangedSubject.OnNext(distancePoint);
    }

    /// <summary>
    /// An aperture whose width or height is within double.Epsilon of zero emits no overlay, so the
    /// previously published one stays on screen.
    /// </summary>
    private void WhenAutoApertureChanges(object sender)
    {
        if (sender is not IAutoAperture aperture)
        {
            return;
        }

        if (Math.Abs(aperture.Width) < double.Epsilon || Math.Abs(aperture.Height) < double.Epsilon)
        {
            return;
        }

        // The translated rotation is negated, so a translated value of 30 becomes -30; a result
        // within epsilon of zero is sent as null.
        var angle = -_degreeTranslator.Translate(aperture.Rotation);
        var center = new Point(aperture.CenterX, aperture.CenterY);
        Size size = new(aperture.Width, aperture.Height);
        var apertureShape = aperture.Shape;

        UpdateAutoAperture(center, size, apertureShape, Math.Abs(angle) < double.Epsilon ? null : angle);
    }

    /// <summary>
    /// The position and angle passed by the router are ignored; the centre is read again from the
    /// cursor.
    /// </summary>
    private void WhenCursorPositionChanges(Point p, double angle)
    {
        UpdateCursor();
    }

    /// <summary>
    /// Same steps as the auto handler, but the result goes to the overlay stream tagged "manual".
    /// </summary>
    private void WhenManualApertureChanges(object sender)
    {
        if (sender is not IManualAperture aperture)
        {
            return;
        }

        if (Math.Abs(aperture.Width) < double.Epsilon || Math.Abs(aperture.Height) < double.Epsilon)
        {
            return;
        }

        var angle = -_degreeTranslator.Translate(aperture.Rotation);
        var center = new Point(aperture.CenterX, aperture.CenterY);
        Size size = new(aperture.Width, aperture.Height);
        var apertureShape = aperture.Shape;

        UpdateManualAperture(center, size, apertureShape, Math.Abs(angle) < double.Epsilon ? null : angle);
    }
}
