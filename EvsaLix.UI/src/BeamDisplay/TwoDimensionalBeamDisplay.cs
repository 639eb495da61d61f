/*
 * Shows two-dimensional frames of numeric data as a palette-coloured bitmap on a templated canvas,
 * with mouse panning and wheel zooming, a draggable crosshair cursor, grid lines at high zoom,
 * overlay shapes and a colour bar. A frame enters through StreamToDisplay on the caller's thread,
 * is converted into a pooled pixel buffer, and is then written into a WriteableBitmap on the
 * dispatcher, where the canvas size and a PanZoomMonitor are rebuilt whenever the frame size
 * changes. Mouse input is composed with Rx streams into pan deltas, zoom deltas and cursor
 * override positions, and every view change funnels through SyncToPanZoomMonitor to refresh
 * transforms, grid lines, sizes and the cursor. Displays that share a group name in static
 * weak-reference registries mirror pan and zoom, or the dragged cursor, to each other. The canvas,
 * beam image and cursor elements only exist after OnApplyTemplate has run.
 */
using EvsaLix.Extensions;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using static System.Windows.Input.MouseCursorHelper;

namespace EvsaLix.UI.BeamDisplay
{
	[TemplatePart(Name = "PART_Host", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_ColorBar", Type = typeof(Image))]
    public sealed partial class TwoDimensionalBeamDisplay : Control, ITwoDimensionalBeamDisplay, IDisposable
	{
        /// <summary>
        /// Created in ConfigureBeamImage and put on the canvas at the lowest Z index; its Source is
        /// switched to the current bitmap, or to null for an empty frame.
        /// </summary>
        private Image _beamImage;
		/// <summary>
		/// Guards _currentBeamImage and _palette, which the frame-building thread writes and the
		/// dispatcher reads while writing pixels.
		/// </summary>
		private readonly object _beamImageLock = new object();
		private readonly ColorBarHelper _colorBarHelper = new ColorBarHelper();
		/// <summary>
		/// Lines taken off the canvas by HideGridLines are pushed here and popped again by
		/// ShowGridLines, so redrawing the grid on every pan or zoom reuses Line objects instead of
		/// allocating new ones.
		/// </summary>
		private readonly Stack<Line> _gridLinesCache = new Stack<Line>();
		/// <summary>
		/// Grid lines now on the canvas; HideGridLines moves every entry back into the cache and
		/// empties this list.
		/// </summary>
		private readonly List<Line> _gridLinesInUse = new List<Line>();
		/// <summary>
		/// Disposables keyed by overlay: RemoveOverlay disposes one key, ClearOverlays disposes
		/// them all.
		/// </summary>
		private readonly KeyedCompositeDisposable<BeamDisplayOverlay> _overlayDisposables = new KeyedCompositeDisposable<BeamDisplayOverlay>();
		/// <summary>
		/// Maps each shown overlay to the helper that owns its shape; the keys stop
		/// AddOverlayToDisplay from adding the same overlay twice.
		/// </summary>
		private readonly Dictionary<BeamDisplayOverlay, IBeamDisplayOverlayShapeHelper> _overlays = new Dictionary<BeamDisplayOverlay, IBeamDisplayOverlayShapeHelper>();
		/// <summary>
		/// Together with _zoomTransform this forms the canvas RenderTransform; both are written
		/// only from the monitor's values in SyncToPanZoomMonitor.
		/// </summary>
		private readonly TranslateTransform _panTransform = new TranslateTransform();
		private readonly ScaleTransform _zoomTransform = new ScaleTransform(1, 1);
		private Canvas _canvas;
		private Image _colorBarBorder;
		/// <summary>
		/// Copy of ColorBarStyle taken on the UI thread in UpdateColorBar, so the frame-building
		/// thread can pick the colour bar action without reading the dependency property.
		/// </summary>
		private ColorBarStyle _colorBarStyle;
		/// <summary>
		/// Written only when ColorPaletteScheme changes, and read by GetPaletteForFill on the
		/// frame-building thread.
		/// </summary>
		private ColorPaletteType _colorPaletteType;
		/// <summary>
		/// Bitmap that frame pixels are written into; replaced when the frame size changes and set
		/// to null when an empty frame arrives.
		/// </summary>
		private WriteableBitmap _currentBeamImage;
		/// <summary>
		/// With _currentBeamImageWidth, the data-region size the current bitmap was created for;
		/// UpdateBeamDisplay compares both to decide whether a new bitmap is needed.
		/// </summary>
		private int _currentBeamImageHeight;
		private int _currentBeamImageWidth;
		/// <summary>
		/// Last frame parameters accepted; UpdateColorBar and UpdatePalette replay it, and it is
		/// the timestamp baseline for replays.
		/// </summary>
		private BeamDisplayParameters _currentDisplay;
		private Line _cursorHorizontal;
		/// <summary>
		/// Moves the dash offset of both cursor lines while the thumb is being dragged, if
		/// AnimateCursorWhenMoving is set.
		/// </summary>
		private DoubleAnimation _cursorScrollAnimation;
		/// <summary>
		/// Transparent rectangle with zero opacity that gives the cursor a hit area; a press over
		/// it starts a cursor drag instead of a pan.
		/// </summary>
		private Rectangle _cursorThumb;
		private Line _cursorVertical;
		/// <summary>
		/// Copy of EmptyFrameFill so the frame-building thread can read it without touching the
		/// dependency property.
		/// </summary>
		private Color _emptyFrameFill;
		/// <summary>
		/// Event source named after the type and trace id; rebuilt on Loaded and when the trace id
		/// changes, and null when no trace id is set, which turns the Begin and End calls into
		/// no-ops.
		/// </summary>
		private BeamDisplayEventSource _log;
		/// <summary>
		/// Copy of MaxColorBarEntries read while building a text colour bar.
		/// </summary>
		private int _maxColorBarEntries = 16;
		/// <summary>
		/// Created on the first non-empty frame and again whenever the frame size changes; until
		/// then it is null and most pan, zoom and cursor methods return early.
		/// </summary>
		private PanZoomMonitor _monitor;
		/// <summary>
		/// Last palette built for a frame; UpdatePalette compares its Type with the requested
		/// scheme to decide whether a redraw is needed.
		/// </summary>
		private ColorPalette _palette;

		// Keeping a reference to handle correct unregistering;
		private INotifyCollectionChanged _registeredNotifiable;
        /// <summary>
        /// Pool for frame pixel buffers: UpdateBeamDisplay rents one per frame and
        /// SyncFrameImageToCanvas returns it in its finally block.
        /// </summary>
        private ArrayPool<byte> _sharedBitmapPool;

        public TwoDimensionalBeamDisplay()
		{
            _sharedBitmapPool = ArrayPool<byte>.Shared;
            // The old event source is disposed before a new one is made, so a control that is
            // unloaded and loaded again keeps a single source.
            Loaded += (sender, args) =>
			{
				_log?.Dispose();
				_log = null;

				string traceId = ControlTrace.GetTraceId(this);
				if (string.IsNullOrEmpty(traceId))
				{
					return;
				}

				_log = DisplayEventSource.Log.NewBeamDisplayEventSource(GetType().Name + "-" + traceId);
			};

			// The source is rebuilt by the next Loaded if the control comes back.
			Unloaded += (sender, args) =>
			{
				_log?.Dispose();
				_log = null;
			};
		}

		/// <summary>
		/// Cleared when the mouse leaves the colour bar image and recomputed from the pointer
		/// position while it moves over it.
		/// </summary>
		public ColorBarEntry HoverEntry
		{
			get { return (ColorBarEntry)GetValue(HoverEntryProperty); }
			set { SetValue(HoverEntryPropertyKey, value); }
		}

		/// <summary>
		/// Grid lines appear once the zoom is strictly above this value; coercion keeps it between
		/// 5 and 50.
		/// </summary>
		public int GridLineVisibilityThreshold
		{
			get { return (int)GetValue(GridLineVisibilityThresholdProperty); }
			set { SetValue(GridLineVisibilityThresholdProperty, value); }
		}

		public int MaxColorBarEntries
		{
			get { return (int)GetValue(MaxColorBarEntriesProperty); }
			set { SetValue(MaxColorBarEntriesProperty, value); }
		}

		public ColorBarStyle ColorBarStyle
		{
			get { return (ColorBarStyle)GetValue(ColorBarStyleProperty); }
			set { SetValue(ColorBarStyleProperty, value); }
		}

		/// <summary>
		/// Set only for the text colour bar style and null otherwise, so at most one of this and
		/// ColorBarDrawingImage is non-null.
		/// </summary>
		public IReadOnlyList<ColorBarEntry> ColorBarEntries
		{
			get { return (IReadOnlyList<ColorBarEntry>)GetValue(ColorBarEntriesProperty); }
			private set { SetValue(ColorBarEntriesPropertyKey, value); }
		}

		public DrawingImage ColorBarDrawingImage
		{
			get { return (DrawingImage)GetValue(ColorBarDrawingImageProperty); }
			private set { SetValue(ColorBarDrawingImageImagePropertyKey, value); }
		}

		/// <summary>
		/// While set, panning and zooming are disabled and the view is centred on this rectangle
		/// whenever a monitor is created or the control is resized.
		/// </summary>
		public Rect? FixedViewArea
		{
			get { return (Rect?)GetValue(FixedViewAreaProperty); }
			set { SetValue(FixedViewAreaProperty, value); }
		}

		public bool AllowZooming
		{
			get { return (bool)GetValue(AllowZoomingProperty); }
			set { SetValue(AllowZoomingProperty, value); }
		}

		public bool AllowPanning
		{
			get { return (bool)GetValue(AllowPanningProperty); }
			set { SetValue(AllowPanningProperty, value); }
		}

		public Color EmptyFrameFill
		{
			get { return (Color)GetValue(EmptyFrameFillProperty); }
			set { SetValue(EmptyFrameFillProperty, value); }
		}

		public string SyncedPanZoomGroup
		{
			get { return (string)GetValue(SyncedPanZoomGroupProperty); }
			set { SetValue(SyncedPanZoomGroupProperty, value); }
		}

		public string SyncedCursorGroup
		{
			get { return (string)GetValue(SyncedCursorGroupProperty); }
			set { SetValue(SyncedCursorGroupProperty, value); }
		}

		public bool SwapCursorMouseCursor
		{
			get { return (bool)GetValue(SwapCursorMouseCursorProperty); }
			set { SetValue(SwapCursorMouseCursorProperty, value); }
		}

		public bool AnimateCursorWhenMoving
		{
			get { return (bool)GetValue(AnimateCursorWhenMovingProperty); }
			set { SetValue(AnimateCursorWhenMovingProperty, value); }
		}

		public CursorMode CursorMode
		{
			get { return (CursorMode)GetValue(CursorModeProperty); }
			set { SetValue(CursorModeProperty, value); }
		}

		public IBeamDisplayImageStreamer ImageStreamer
		{
			get { return (IBeamDisplayImageStreamer)GetValue(ImageStreamerProperty); }
			set { SetValue(ImageStreamerProperty, value); }
		}

		public IEnumerable<BeamDisplayOverlay> Overlays
		{
			get { return (IEnumerable<BeamDisplayOverlay>)GetValue(OverlaysProperty); }
			set { SetValue(OverlaysProperty, value); }
		}

		/// <summary>
		/// Coerced into the monitor's MinZoom to MaxZoom range once a monitor exists;
		/// SyncToPanZoomMonitor writes the monitor's zoom back with SetCurrentValue so two-way
		/// bindings stay in place.
		/// </summary>
		public double ZoomLevel
		{
			get { return (double)GetValue(ZoomLevelProperty); }
			set { SetValue(ZoomLevelProperty, value); }
		}

		public IBeamDisplayPositionNotifiable PositionListener
		{
			get { return (IBeamDisplayPositionNotifiable)GetValue(PositionListenerProperty); }
			set { SetValue(PositionListenerProperty, value); }
		}

		public ColorPaletteType ColorPaletteScheme
		{
			get { return (ColorPaletteType)GetValue(ColorPaletteSchemeProperty); }
			set { SetValue(ColorPaletteSchemeProperty, value); }
		}

		/// <summary>
		/// Mouse position in canvas coordinates, which are image pixel units before the zoom and
		/// pan transforms; null after the mouse leaves the canvas.
		/// </summary>
		public Point? PositionUnderMouse
		{
			get { return (Point?)GetValue(PositionUnderMouseProperty); }
			private set { SetValue(PositionUnderMousePropertyKey, value); }
		}

		/// <summary>
		/// Position produced while dragging the cursor thumb or pushed from a grouped peer; it
		/// takes precedence over CursorPosition and is clamped to the monitor's display bounds by
		/// coercion.
		/// </summary>
		public Point? CursorOverridePosition
		{
			get { return (Point?)GetValue(CursorOverridePositionProperty); }
			private set { SetValue(CursorOverridePositionPropertyKey, value); }
		}

		/// <summary>
		/// Scales mouse wheel steps into zoom deltas; coerced to at least 1, default 5.
		/// </summary>
		public double ZoomMultiplier
		{
			get { return (double)GetValue(ZoomMultiplierProperty); }
			set { SetValue(ZoomMultiplierProperty, value); }
		}

		/// <summary>
		/// Cursor location set from outside; shown whenever CursorOverridePosition is null.
		/// </summary>
		public Point? CursorPosition
		{
			get { return (Point?)GetValue(CursorPositionProperty); }
			set { SetValue(CursorPositionProperty, value); }
		}

		/// <summary>
		/// Unhooks the colour bar handlers and the overlay collection, then disposes each overlay
		/// helper that implements IDisposable and empties the overlay map.
		/// </summary>
		public void Dispose()
		{
			_colorBarHelper.Dispose();
			_overlayDisposables.Dispose();
			_currentBeamImage?.Freeze();

			if (_colorBarBorder != null)
			{
				_colorBarBorder.PreviewMouseMove -= PreviewColorBarBorderMouseMove;
				_colorBarBorder.MouseEnter -= ColorBarBorderMouseEnter;
				_colorBarBorder.MouseLeave -= ColorBarBorderMouseLeave;
			}

			// Ensure that we unregister from the collection.
			if (_registeredNotifiable != null)
			{
				_registeredNotifiable.CollectionChanged -= OnOverlayCollectionChanged;
				_registeredNotifiable = null;
			}

			foreach (IBeamDisplayOverlayShapeHelper overlay in _overlays.Values)
			{
				(overlay as IDisposable)?.Dispose();
			}
			_overlays.Clear();
		}

		/// <summary>
		/// When true and the call arrives on the dispatcher thread, frames are applied
		/// synchronously instead of being queued, so the bitmap is updated before the call returns.
		/// </summary>
		internal bool SyncFrameInline { get; set; } = false;

		/// <summary>
		/// Passes checkTimeStamp as false, so every streamed frame is accepted whatever its
		/// timestamp; only the palette and colour bar replays compare timestamps.
		/// </summary>
		public void StreamToDisplay(BeamDisplayParameters parameters)
		{
			UpdateBeamDisplay(parameters, false);
		}

		/// <summary>
		/// The order of the configure steps matters: ConfigureBeamImage and ConfigureCursor create
		/// the elements that ConfigureCanvas adds, and ConfigureEvents subscribes to the cursor
		/// thumb, so the cursor must already exist. Without a PART_Host canvas none of this runs.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_canvas = Template.FindName("PART_Host", this) as Canvas;
			_colorBarBorder = Template.FindName("PART_ColorBar", this) as Image;
			if (_canvas != null)
			{
				// Keeps the zoomed and panned canvas from drawing outside the control.
				ClipToBounds = true;
				ConfigureBeamImage();
				ConfigureCursor();
				ConfigureCanvas();
				ConfigureEvents();
				SetCursorVisibility();
				SyncCursorPosition();
				SetAdjustedControlSizes();
			}
			if (_colorBarBorder != null)
			{
				_colorBarBorder.PreviewMouseMove += PreviewColorBarBorderMouseMove;
				_colorBarBorder.MouseEnter += ColorBarBorderMouseEnter;
				_colorBarBorder.MouseLeave += ColorBarBorderMouseLeave;
			}

			// Shows the pan pointer only when CanPan already holds; with no monitor yet this falls
			// back to the arrow.
			SetDefaultMouseCursor();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// Any click on the control takes keyboard focus before normal mouse handling runs.
			Focus();
			base.OnMouseDown(e);
		}

		private void AddOverlayToDisplay(BeamDisplayOverlay overlay)
		{
			// Must run on the UI thread because it touches the canvas children.
			if (!CheckAccess())
			{
				throw new InvalidOperationException("Adding an overlay can only be done on the UI thread.");
			}

			if (_overlays.ContainsKey(overlay))
			{
				return;
			}

			IBeamDisplayOverlayShapeHelper helper = BeamDisplayOverlayShapeHelperFactory.CreateOverlayHelper(overlay);
			Panel.SetZIndex(helper.Shape, OVERLAY_Z_INDEX);
			_overlays.Add(overlay, helper);

			// Before the template is applied there is no canvas; ConfigureCanvas later adds every
			// shape already in the map.
			_canvas?.Children.Add(helper.Shape);
			// Gives the new shape the current zoom adjustment factor through
			// SetAdjustedControlSizes.
			SyncToPanZoomMonitor();
		}

		private ColorPalette BuildNewFrameImage(BeamDisplayParameters parameters, byte[] bitmap)
		{
			Color emptyFrameFill = _emptyFrameFill;

			ColorPalette palette = GetPaletteForFill(parameters);

            // Reinterprets the byte buffer as one int per pixel, four bytes each, matching the
            // Pbgra32 bitmap. A pooled array can be longer than requested, so the span can hold
            // more entries than the frame has pixels.
            var parameterbitmap = MemoryMarshal.Cast<byte,int>(bitmap.AsSpan());
            parameterbitmap.FillBufferWithFrame(
                parameters.DataRegion,
                parameters.FullWidth,
                parameters.GetData(),
				palette,
				emptyFrameFill);

			// Returned so the caller can store it and build the colour bar from it; it is null
			// when the parameters skip the palette fill.
			return palette;
		}

		private bool CanPan()
		{
			// With no monitor, the null-conditional yields null and the ?? turns it into false, so
			// panning is impossible before the first frame; it is also off at minimum zoom, where
			// there is nothing to pan to.
			return AllowPanning
				   && !FixedViewArea.HasValue
				   && (!_monitor?.IsAtMinZoom ?? false);
		}

		private bool CanZoom()
		{
			return AllowZooming
				   && !FixedViewArea.HasValue;
		}

		private void ClearOverlays()
		{
			// Shapes are removed and the map is emptied, then all keyed disposables are released
			// together.
			foreach (KeyValuePair<BeamDisplayOverlay, IBeamDisplayOverlayShapeHelper> overlay in _overlays)
			{
				_canvas.Children.Remove(overlay.Value.Shape);
			}
			_overlays.Clear();
			_overlayDisposables.DisposeAll();
		}

		private static object CoerceGridLineVisibilityThreshold(DependencyObject d, object basevalue)
		{
			int value = (int)basevalue;
			// Clamps into 5 to 50: 3 becomes 5, 60 becomes 50, and the default 25 is kept.
			return value < 5 ? 5 : value > 50 ? 50 : value;
		}

		private void ColorBarBorderMouseEnter(object sender, MouseEventArgs e)
		{
			CreateHoverEntryValue(e.GetPosition(_colorBarBorder));
		}

		private void ColorBarBorderMouseLeave(object sender, MouseEventArgs e)
		{
			HoverEntry = null;
		}

		private void ConfigureBeamImage()
		{
			_beamImage = new Image();
			// Nearest-neighbour scaling keeps each data pixel a sharp block when zoomed instead of
			// blending neighbouring values.
			RenderOptions.SetBitmapScalingMode(_beamImage, BitmapScalingMode.NearestNeighbor);
		}

		private void ConfigureCanvas()
		{
			Panel.SetZIndex(_beamImage, DISPLAY_Z_INDEX);
			_canvas.Children.Add(_beamImage);

			Panel.SetZIndex(_cursorHorizontal, OVERLAY_Z_INDEX);
			_canvas.Children.Add(_cursorHorizontal);

			Panel.SetZIndex(_cursorVertical, OVERLAY_Z_INDEX);
			_canvas.Children.Add(_cursorVertical);

			Panel.SetZIndex(_cursorThumb, MOUSE_ENABLED_Z_INDEX);
			_canvas.Children.Add(_cursorThumb);

			foreach (IBeamDisplayOverlayShapeHelper overlay in _overlays.Values)
			{
				_canvas.Children.Add(overlay.Shape);
			}

			// TransformGroup applies its children in order, so the scale comes first and the pan
			// offset is applied afterwards in scaled units.
			var transformGroup = new TransformGroup();
			transformGroup.Children.Add(_zoomTransform);
			transformGroup.Children.Add(_panTransform);
			_canvas.RenderTransform = transformGroup;

			// Pins the canvas to the top-left so both transforms work from the control's origin.
			_canvas.HorizontalAlignment = HorizontalAlignment.Left;
			_canvas.VerticalAlignment = VerticalAlignment.Top;

			// Mouse moves map to canvas coordinates and leaving maps to null; the merged stream
			// feeds PositionUnderMouse, whose change callback informs PositionListener.
			IObservable<Point?> beamDisplayMouseMove = _canvas.Events()
															  .PreviewMouseMove
															  .Select(args => (Point?)args.GetPosition(_canvas)),
								ignoreMouseLeaveSequence = _canvas.Events()
																  .MouseLeave
																  .Select(_ => (Point?)null);

			// Allow consumers of this class to get the current position of the mouse.
			beamDisplayMouseMove.Merge(ignoreMouseLeaveSequence)
								.Subscribe(p => PositionUnderMouse = p);
		}

		private void ConfigureCursor()
		{
			// Shared by both lines, giving two units of dash and two of gap.
			var strokeDashArray = new DoubleCollection {2, 2};
			_cursorVertical = new Line() { StrokeThickness = CURSOR_THICKNESS, Opacity = CURSOR_OPACITY, Stroke = CursorLineBrush, StrokeDashArray = strokeDashArray };
			_cursorHorizontal = new Line() { StrokeThickness = CURSOR_THICKNESS, Opacity = CURSOR_OPACITY, Stroke = CursorLineBrush, StrokeDashArray = strokeDashArray };

			_cursorThumb = new Rectangle { Width = CURSOR_THUMB_SIZE, Height = CURSOR_THUMB_SIZE, Opacity = 0, Fill = Brushes.Transparent};
			// Runs the dash offset on a fifteen-second repeating cycle so the dashed lines appear
			// to move while dragging.
			_cursorScrollAnimation = new DoubleAnimation
									 {
										 To = 200,
										 RepeatBehavior = RepeatBehavior.Forever,
										 Duration = TimeSpan.FromSeconds(15),
										 By = 2
									 };

			// The lines' lengths follow the canvas size, so they span the whole image again when a
			// new frame size resizes the canvas.
			Binding cursorHorizontalWidthBinding = new Binding("Width")
												   {
													   Source = _canvas
												   },
					cursorVerticalHeightBinding = new Binding("Height")
												  {
													  Source = _canvas
												  };

			BindingOperations.SetBinding(_cursorVertical, HeightProperty, cursorVerticalHeightBinding);
			BindingOperations.SetBinding(_cursorHorizontal, WidthProperty, cursorHorizontalWidthBinding);

			// Returns early here until a monitor exists, so the cursor is first drawn after a
			// frame arrives.
			SyncCursorPosition();
		}

		private void ConfigureEvents()
		{
			// On resize the monitor gets the new viewport size and, when a fixed area is set, is
			// centred on it again before the view is refreshed.
			this.Events()
				.SizeChanged
				.Subscribe(args =>
				{
					if (_monitor == null)
					{
						return;
					}

					_monitor.SetViewPortSize(args.NewSize.Width, args.NewSize.Height);
					if (FixedViewArea.HasValue)
					{
						_monitor.CenterOnFixedArea(FixedViewArea.Value);
					}

					SyncToPanZoomMonitor();
				});

			// Preview events on the control see presses and releases before the thumb and overlays
			// handle them, so drags start and end reliably.
			IObservable<MouseButtonEventArgs> beamDisplayMouseLeftButtonDown = this.Events()
																					   .PreviewMouseLeftButtonDown,
											  beamDisplayMouseLeftButtonUp = this.Events()
																					.PreviewMouseLeftButtonUp;
			IObservable<MouseEventArgs> beamDisplayMouseLeaveEvents = this.Events()
																			 .MouseLeave;
			IObservable<Point> panCurrentPosition = this.Events()
														   .PreviewMouseMove
														   .Select(args => args.GetPosition(this));

			// Every wheel event is marked handled, even when zooming is off, so it does not travel
			// on to parents. One standard notch of 120 with ZoomMultiplier 5 gives a delta of 120
			// / 120 * 5 = 5.
			IObservable<ZoomDelta> mouseWheelZoomEvents = this.Events()
																 .PreviewMouseWheel
																 .Do(args => { args.Handled = true; })
																 .Where(_ => CanZoom())
																 .Select(args => new ZoomDelta(args.Delta / MOUSE_WHEEL_SENSITIVITY * ZoomMultiplier,
																							   args.GetPosition(this)));

			// A press outside the thumb while panning is allowed emits the start point; a release
			// or leaving the control emits null, which ends the drag.
			IObservable<Point?> panOrigin = beamDisplayMouseLeftButtonDown
											.Where(_ => !_cursorThumb.IsMouseOver && CanPan())
											.Select(args => (Point?)args.GetPosition(this))
											.Merge(beamDisplayMouseLeftButtonUp.Select(_ => (Point?)null))
											.Merge(beamDisplayMouseLeaveEvents.Select(_ => (Point?)null));

			// CombineLatest pairs every move with the latest origin and emits null when no drag is
			// active; it emits nothing until both streams have produced a value.
			IObservable<Point?> panFinalPositions = panOrigin.CombineLatest(panCurrentPosition,
				(origin, currentPosition) =>
				{
					if (!origin.HasValue)
					{
						return (Point?)null;
					}

					return currentPosition;
				});
			// Turns positions into consecutive deltas. The first point of a drag yields a
			// zero-length delta from itself; later ones run from the previous To to the new point.
			// For moves at (10,10) then (13,12): (10,10)->(10,10), then (10,10)->(13,12). A null
			// resets the state so the next drag starts fresh.
			IObservable<DragDelta> allPanEvents = panFinalPositions.Scan(default(DragDelta?),
																		 (last, current) =>
																		 {
																			 if (!current.HasValue)
																			 {
																				 return null;
																			 }

																			 var next = !last.HasValue
																							? new DragDelta(current.Value, current.Value)
																							: new DragDelta(last.Value.To, current.Value);

																			 // Require the pointer to have moved at least one pixel to capture the mouse. Without this requirement,
																			 // we wind up triggering OnLostMouseCapture which unfortunately uses the mouse position to determine
																			 // if that was actually legitimate.
																			 if (next.DeltaX > 0 || next.DeltaY > 0)
																			 {
																				 if (!IsMouseCaptured)
																				 {
																					 CaptureMouse();
																				 }
																			 }

																			 // Update the pan cursor immediately to get the most responsive drags we can.
																			 OverrideMouseCursor(PanActiveCursor);

																			 return next;
																		 })
											   .Where(v => v.HasValue)
											   .Select(v => v.Value);

			// The local view pans first, so the group sync reads the already updated monitor pan
			// location.
			allPanEvents.Subscribe(dragDelta =>
			{
				PanByDelta(dragDelta);
				SyncPanWithGroupedDisplays(this);
			});

			// Zooms locally, then sends the new zoom and pan to grouped displays.
			mouseWheelZoomEvents.Subscribe(zoomDelta =>
			{
				ZoomByDelta(zoomDelta);
				SyncZoomWithGroupedDisplays(this);
			});

			// Positions in canvas coordinates, so the cursor is expressed in image pixel units
			// whatever the zoom.
			IObservable<Point> cursorThumbPosition = this.Events()
															.PreviewMouseMove
															.Select(args => args.GetPosition(_canvas));

			IObservable<MouseEventArgs> cursorThumbMouseEnterEvents = _cursorThumb.Events()
																				  .MouseEnter,
										cursorThumbMouseLeaveEvents = _cursorThumb.Events()
																				  .MouseLeave;

			IObservable<MouseButtonEventArgs> cursorThumbMouseLeftButtonDown = _cursorThumb.Events()
																							.PreviewMouseLeftButtonDown;

			// Starts a cursor drag only for presses over the thumb once a monitor exists; this is
			// the complement of the pan condition on IsMouseOver, so one press never starts both.
			// It ends on the same release and leave events as panning.
			IObservable<Point?> cursorOrigin = beamDisplayMouseLeftButtonDown
											   .Where(_ => _cursorThumb.IsMouseOver && _monitor != null)
											   .Select(args => (Point?)args.GetPosition(_canvas))
											   .Merge(beamDisplayMouseLeftButtonUp.Select(_ => (Point?)null))
											   .Merge(beamDisplayMouseLeaveEvents.Select(_ => (Point?)null));
			// Starts the dash animation as soon as the thumb is pressed; the release handler stops
			// it.
			cursorThumbMouseLeftButtonDown.Subscribe(_ => { EnableCursorAnimation(); });

			IObservable<Point?> cursorFinalPositions = cursorOrigin.CombineLatest(cursorThumbPosition,
				(origin, currentPosition) =>
				{
					if (!origin.HasValue)
					{
						return (Point?)null;
					}

					// Some workflows may cause the user to let go of the mouse button and then click again and drag very quickly
					// and the PreviewMouseLeftButtonUp event does not always trigger prior to the mouse button being pressed down
					// again to continue the drag.  As such we must still check for capture.
					if (!IsMouseCaptured)
					{
						CaptureMouse();
					}

					// Hides the pointer during a cursor drag so only the crosshair shows.
					OverrideMouseCursor(Cursors.None);
					return currentPosition;
				})
											  .Select(p =>
											  {
												if (p.HasValue)
												{
													if (CursorMode == CursorMode.VerticalOnly)
													{
														return new Point(CursorPosition?.X ?? p.Value.X, p.Value.Y);
													}

													if (CursorMode == CursorMode.HorizontalOnly)
													{
														return new Point(p.Value.X, CursorPosition?.Y ?? p.Value.Y);
													}
												}

												return p;
											  });

			// Coercion clamps the point to the display bounds and the change callback redraws and
			// informs peers; null on release clears the override, so the cursor falls back to
			// CursorPosition.
			cursorFinalPositions.Subscribe(p => { CursorOverridePosition = p; });

			// After a release the pointer becomes the axis pointer if still over the thumb,
			// otherwise the application-wide override is cleared.
			beamDisplayMouseLeftButtonUp.Subscribe(_ =>
			{
				if (_cursorThumb.IsMouseOver)
				{
					OverrideMouseCursor(GetMouseCursorForCursor());
				}
				else
				{
					OverrideMouseCursor();
				}

				DisableCursorAnimation();
			});
			cursorThumbMouseLeaveEvents.Subscribe(_ => OverrideMouseCursor());
			cursorThumbMouseEnterEvents.Subscribe(_ => OverrideMouseCursor(GetMouseCursorForCursor()));

			// Stop capturing the mouse when we are done panning or cursoring.
			beamDisplayMouseLeftButtonUp.Cast<MouseEventArgs>()
										.Merge(beamDisplayMouseLeaveEvents)
										.Subscribe(_ => ReleaseMouseCapture());
		}

		private static WriteableBitmap CreateBitmap(int width, int height)
		{
			// At 96 DPI one bitmap pixel is one device-independent unit, matching a canvas whose
			// width and height equal the data region's size.
			return new WriteableBitmap(width, height, BITMAP_DPI, BITMAP_DPI, PixelFormats.Pbgra32, null);
		}

		private void DisableCursorAnimation()
		{
			// Passing a null animation removes the running one, so the dash offset returns to its
			// base value.
			_cursorHorizontal.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
			_cursorVertical.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
		}

		private void EnableCursorAnimation()
		{
			// When the animation option is off a drag leaves the dashes still.
			if (!AnimateCursorWhenMoving)
			{
				return;
			}

			_cursorHorizontal.BeginAnimation(Shape.StrokeDashOffsetProperty, _cursorScrollAnimation);
			_cursorVertical.BeginAnimation(Shape.StrokeDashOffsetProperty, _cursorScrollAnimation);
		}

		private void FixViewToArea(Rect areaValue)
		{
			// Before the first frame there is nothing to centre; the next SyncFrameImageToCanvas
			// centres on FixedViewArea when it creates the monitor.
			if (_monitor == null)
			{
				return;
			}

			_monitor.CenterOnFixedArea(areaValue);
			SyncToPanZoomMonitor();
		}

		private static readonly Cursor PanActiveCursor = LoadCursorFromResource(Images.Resource.pan_active);

		private static readonly Cursor PanCursor = LoadCursorFromResource(Images.Resource.pan);

		private Rect GetBeamDisplayBounds()
		{
			// Callers must ensure a monitor exists.
			return _monitor.DisplayBounds;
		}

		/// <summary>
		/// Returns work to run later on the dispatcher in SyncFrameImageToCanvas. The text style
		/// builds at most _maxColorBarEntries entries, using the translator to label values; the
		/// gradient style builds a drawing from the palette; any other style hides the bar.
		/// </summary>
		private Action GetColorBarUpdateAction(ColorBarStyle colorBarStyle, ColorPalette palette, EvsaLix.Results.Translation.IResultValueTranslator translator)
		{
			if (colorBarStyle == ColorBarStyle.Text)
			{
				return () => SetColorBarToText(_colorBarHelper.BuildTextColorBar(palette, _maxColorBarEntries, translator));
			}

			if (colorBarStyle == ColorBarStyle.Gradient)
			{
				return () => SetColorBarToGradient(_colorBarHelper.BuildGradientColorBar(palette));
			}

			return HideColorBar;
		}

		private Cursor GetMouseCursorForCursor()
		{
			switch (CursorMode)
			{
				case CursorMode.VerticalOnly:
					// SwapCursorMouseCursor exchanges the up-down and left-right pointers for the
					// two single-axis modes.
					return SwapCursorMouseCursor ? CursorLeftRightMouseCursor : CursorUpDownMouseCursor;
				case CursorMode.HorizontalOnly:
					return SwapCursorMouseCursor ? CursorUpDownMouseCursor : CursorLeftRightMouseCursor;
				default:
					return CursorAllMouseCursor;
			}
		}

		private ColorPalette GetPaletteForFill(BeamDisplayParameters parameters)
		{
			// A null palette tells FillBufferWithFrame to skip palette colouring for this frame.
			if (parameters.SkipColorPaletteFill)
			{
				return null;
			}

			// Missing bounds fall back to a minimum of 0, a maximum of int.MaxValue and an offset
			// of 0.
			return new ColorPalette(_colorPaletteType,
									parameters.MinValue ?? 0,
									parameters.MaxValue ?? int.MaxValue,
									parameters.Offset ?? 0);
		}

		private double GetZoomAdjustmentFactor()
		{
			// Returns the zoom, or 1 when there is no monitor or the zoom is zero; sizes divided
			// by it keep a constant on-screen size. At zoom 4 a 3-unit cursor line becomes 0.75
			// canvas units, still 3 units on screen.
			return Math.Abs(_monitor?.Zoom ?? 0) < double.Epsilon ? 1 : (_monitor?.Zoom ?? 1);
		}

		private void HideColorBar()
		{
			ColorBarEntries = null;
			ColorBarDrawingImage = null;
		}

		private void HideCursor()
		{
			_cursorVertical.Visibility = Visibility.Collapsed;
			_cursorHorizontal.Visibility = Visibility.Collapsed;
			_cursorThumb.Visibility = Visibility.Collapsed;
		}

		private void HideGridLines()
		{
			foreach (Line line in _gridLinesInUse)
			{
				_canvas.Children.Remove(line);
				// Removed lines go back to the cache rather than being dropped.
				_gridLinesCache.Push(line);
			}
			_gridLinesInUse.Clear();
		}

		private static object OnCoerceCursorOverridePosition(DependencyObject d, object basevalue)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return basevalue;
			}

			Point currentPosition;
			// Anything but a Point, including null, coerces to null, which clears the override.
			if (basevalue is Point)
			{
				currentPosition = (Point)basevalue;
			}
			else
			{
				return null;
			}

			// Without a monitor, as on a grouped peer that has not received a frame yet, there are
			// no bounds to clamp to, so the point is kept as given.
			if (display._monitor == null)
			{
				return currentPosition;
			}

			// Clamps each axis into the monitor's display bounds: with bounds 0 to 100 on both
			// axes, (-5, 40) becomes (0, 40) and (120, 130) becomes (100, 100).
			Rect imageBounds = display.GetBeamDisplayBounds();

			double adjustedX;
			if (currentPosition.X < imageBounds.Left)
			{
				adjustedX = imageBounds.Left;
			}
			else if (currentPosition.X > imageBounds.Right)
			{
				adjustedX = imageBounds.Right;
			}
			else
			{
				adjustedX = currentPosition.X;
			}

			double adjustedY;
			if (currentPosition.Y < imageBounds.Top)
			{
				adjustedY = imageBounds.Top;
			}
			else if (currentPosition.Y > imageBounds.Bottom)
			{
				adjustedY = imageBounds.Bottom;
			}
			else
			{
				adjustedY = currentPosition.Y;
			}

			return new Point(adjustedX, adjustedY);
		}

		private static object OnCoerceZoomLevel(DependencyObject d, object basevalue)
		{
			var display = d as TwoDimensionalBeamDisplay;
			// Before the first frame no limits are known, so the value passes through unchanged.
			if (display?._monitor == null)
			{
				return basevalue;
			}

			var value = (double)basevalue;
			// Clamps into the monitor's zoom range: a value below MinZoom becomes MinZoom, one
			// above MaxZoom becomes MaxZoom.
			if (value < display._monitor.MinZoom)
			{
				return display._monitor.MinZoom;
			}
			else if (value > display._monitor.MaxZoom)
			{
				return display._monitor.MaxZoom;
			}

			return basevalue;
		}

		private static object OnCoerceZoomMultiplier(DependencyObject dependencyObject, object baseValue)
		{
			// Non-double values and anything below 1 coerce to 1.0: 0.5 becomes 1.0, while 3 stays
			// 3.
			return !(baseValue is double) || (double) baseValue < 1
				       ? 1.0
				       : baseValue;
		}

		private static void OnColorBarStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			// Redraws the last frame so the new style takes effect.
			display?.UpdateColorBar();
		}

		private static void OnColorPaletteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			// Only rebuilds the frame if the palette type actually differs.
			display?.UpdatePalette((ColorPaletteType)e.NewValue);
		}

		private static void OnCursorModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			display?.SetCursorVisibility();
			// Switching modes changes which cursor parts are visible and the thumb's shape.
			display?.SetAdjustedControlSizes();
		}

		private static void OnCursorOverridePositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			Point? oldPosition = e.OldValue as Point?,
				   newPosition = e.NewValue as Point?;

			// Listener, cursor drawing and grouped displays are updated only on a real change, and
			// the listener gets the new position before the peers are told.
			if (newPosition != oldPosition)
			{
				display.PositionListener?.HandleCursorOverridePosition(e.NewValue as Point?);
				display.SyncCursorPosition();

				SyncOverrideCursorWithGroupedDisplays(display, newPosition);
			}
		}

		private static void OnCursorPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			Point? oldPosition = e.OldValue as Point?,
				   newPosition = e.NewValue as Point?;

			if (newPosition != oldPosition)
			{
				// Redraws only on a real change; an active override still takes precedence in
				// SyncCursorPosition.
				display.SyncCursorPosition();
			}
		}

		private static void OnEmptyFrameFillProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			// Takes effect on the next frame built.
			display._emptyFrameFill = (Color)e.NewValue;
		}

		private static void OnFixedViewAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			// Only a new rectangle moves the view; clearing the property leaves the view where it
			// is and re-enables panning and zooming.
			if (e.NewValue is Rect newRect)
			{
				display.FixViewToArea(newRect);
			}
		}

		private static void OnGridLineVisibilityThresholdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			// Re-evaluates whether grid lines should be shown at the current zoom.
			display?.SyncToPanZoomMonitor();
		}

		private static void OnImageStreamerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			// The old streamer is detached before the new one is attached, so the control is never
			// attached to both.
			var oldValue = e.OldValue as IBeamDisplayImageStreamer;
			oldValue?.Detach(display);

			var newValue = e.NewValue as IBeamDisplayImageStreamer;
			newValue?.Attach(display);
		}

		private static void OnMaxColorBarEntriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			// Takes effect the next time a text colour bar is built.
			display._maxColorBarEntries = (int)e.NewValue;
		}

		private void OnOverlayCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						// Added and removed items are mirrored one by one; items that are not
						// BeamDisplayOverlay are ignored by OfType.
						IEnumerable<BeamDisplayOverlay> newOverlays = e.NewItems.OfType<BeamDisplayOverlay>();
						foreach (BeamDisplayOverlay overlay in newOverlays)
						{
							AddOverlayToDisplay(overlay);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					{
						IEnumerable<BeamDisplayOverlay> oldOverlays = e.OldItems.OfType<BeamDisplayOverlay>();
						foreach (BeamDisplayOverlay overlay in oldOverlays)
						{
							RemoveOverlay(overlay);
						}
					}
					break;
				// A Reset clears all overlays, then re-adds NewItems when supplied; a Reset from
				// ObservableCollection.Clear carries no NewItems, so the display ends up empty.
				case NotifyCollectionChangedAction.Reset:
					ClearOverlays();
					if (e.NewItems != null)
					{
						IEnumerable<BeamDisplayOverlay> replacementOverlays = e.NewItems.OfType<BeamDisplayOverlay>();
						foreach (BeamDisplayOverlay overlay in replacementOverlays)
						{
							AddOverlayToDisplay(overlay);
						}
					}
					break;
				// Replace and Move change nothing on the display.
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
				default:
					return;
			}
		}

		private static void OnOverlaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			// Every previous overlay is removed first, so the new collection fully replaces it.
			display.ClearOverlays();

			// Unwire from potential INotifyCollectionChanged collection.
			var oldNotifiable = e.OldValue as INotifyCollectionChanged;
			if (oldNotifiable != null)
			{
				oldNotifiable.CollectionChanged -= display.OnOverlayCollectionChanged;
			}

			// Non-enumerable values or null leave the display without overlays.
			var overlays = e.NewValue as IEnumerable<BeamDisplayOverlay>;
			if (overlays != null)
			{
				var newNotifiable = overlays as INotifyCollectionChanged;
				if (newNotifiable != null)
				{
					newNotifiable.CollectionChanged += display.OnOverlayCollectionChanged;

					// This is used solely to guarantee correct unwiring in the event of it being set to something else.

					display._registeredNotifiable = newNotifiable;
				}

				// Items already in the collection are added directly; later changes arrive through
				// OnOverlayCollectionChanged.
				foreach (BeamDisplayOverlay overlay in overlays)
				{
					display.AddOverlayToDisplay(overlay);
				}
			}
		}

		private static void OnPositionListenerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			// A newly set listener immediately receives the current cursor override and mouse
			// position, so it does not wait for the next move.
			display?.PositionListener?.HandleCursorOverridePosition(display.CursorOverridePosition);
			display?.PositionListener?.HandleMousePosition(display.PositionUnderMouse);
		}

		private static void OnPositionUnderMouseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			// Forwards every mouse position change, including null when the mouse leaves.
			display?.PositionListener?.HandleMousePosition(e.NewValue as Point?);
		}

		private static void OnSyncedCursorGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			string newGroup = e.NewValue as string,
			       oldGroup = e.OldValue as string;

			if (!string.IsNullOrEmpty(oldGroup))
			{
				// Finds this display's weak reference in the old group and removes it, so cursor
				// moves there no longer reach it.
				if (SyncedCursorGroups.TryGetValue(oldGroup, out List<WeakReference<TwoDimensionalBeamDisplay>> displays))
				{
					WeakReference<TwoDimensionalBeamDisplay> removeMe = displays.FirstOrDefault(gd =>
																									 gd.TryGetTarget(out var
																										 aDisplay) &&
																									 ReferenceEquals(
																										 display,
																										 aDisplay));
					displays.Remove(removeMe);
				}
			}

			if (!string.IsNullOrEmpty(newGroup))
			{
				// Creates the group's list on first use; references whose targets are gone fail
				// TryGetTarget and are skipped by the sync methods.
				List<WeakReference<TwoDimensionalBeamDisplay>> syncedDisplays =
					SyncedCursorGroups.GetOrAddValue(newGroup,
													 () => new List<WeakReference<TwoDimensionalBeamDisplay>>());
				syncedDisplays.Add(new WeakReference<TwoDimensionalBeamDisplay>(display));
			}
		}

		private static void OnSyncedPanZoomGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var display = d as TwoDimensionalBeamDisplay;
			if (display == null)
			{
				return;
			}

			string newGroup = e.NewValue as string,
			       oldGroup = e.OldValue as string;

			if (!string.IsNullOrEmpty(oldGroup))
			{
				// Same membership handling as cursor groups, but in the pan and zoom registry.
				if (SyncedPanZoomGroups.TryGetValue(oldGroup,
													out List<WeakReference<TwoDimensionalBeamDisplay>> displays))
				{
					WeakReference<TwoDimensionalBeamDisplay> removeMe = displays.FirstOrDefault(
																									 gd =>
																									 {
																										 return gd.TryGetTarget(out
																											 var aDisplay) &&
																											ReferenceEquals
																												(
																													display,
																													aDisplay);
																									 });
					displays.Remove(removeMe);
				}
			}

			if (!string.IsNullOrEmpty(newGroup))
			{
				List<WeakReference<TwoDimensionalBeamDisplay>> syncedDisplays =
					SyncedPanZoomGroups.GetOrAddValue(newGroup,
													  () => new
														  List<WeakReference<TwoDimensionalBeamDisplay>>());
				syncedDisplays.Add(new WeakReference<TwoDimensionalBeamDisplay>(display));
			}
		}

		private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TwoDimensionalBeamDisplay)?._monitor?.SetZoom((double)e.NewValue);

			var display = d as TwoDimensionalBeamDisplay;
			display?.SyncToPanZoomMonitor();
		}

		private static void OverrideMouseCursor(Cursor cursor = null)
		{
			// Mouse.OverrideCursor is application-wide; null restores the normal per-element
			// pointers.
			Mouse.OverrideCursor = cursor;
		}

		private void PanByDelta(DragDelta delta)
		{
			if (_monitor == null)
			{
				return;
			}

			// The monitor applies the drag delta and limits; the view is then redrawn from its
			// state.
			_monitor.PanByDelta(delta);
			SyncToPanZoomMonitor();
		}

		/// <summary>
		/// Used by grouped peers to follow another display's pan location.
		/// </summary>
		private void PanToLocation(Point location)
		{
			if (_monitor == null)
			{
				return;
			}

			_monitor?.PanToLocation(location);
			SyncToPanZoomMonitor();
		}

		private void PreviewColorBarBorderMouseMove(object sender, MouseEventArgs e)
		{
			CreateHoverEntryValue(e.GetPosition(_colorBarBorder));
		}

		private void QueueFrameImageSyncToCanvas(BeamDisplayParameters parameters, byte[] buffer,
												 Action syncAction)
		{
			// Buffer ownership passes to SyncFrameImageToCanvas, which returns it to the pool once
			// the queued work runs.
			Dispatcher.InvokeAsync(() => { SyncFrameImageToCanvas(parameters, buffer, syncAction); });
		}

		private void RemoveOverlay(BeamDisplayOverlay overlay)
		{
			// Must run on the UI thread because it changes canvas children.
			if (!CheckAccess())
			{
				throw new InvalidOperationException("Adding an overlay can only be done on the UI thread.");
			}

			// Overlays not in the map are ignored; for known ones the shape is removed, the keyed
			// disposables released and the helper disposed.
			if (_overlays.ContainsKey(overlay))
			{
				IBeamDisplayOverlayShapeHelper helper = _overlays[overlay];
				_canvas.Children.Remove(helper.Shape);

				_overlays.Remove(overlay);
				_overlayDisposables.Dispose(overlay);

				helper.Dispose();
			}
		}

		private void SetAdjustedControlSizes()
		{
			if (_monitor == null)
			{
				return;
			}

			// Keeps the cursor lines and thumb at constant on-screen size. At zoom 2 in All mode
			// the thumb is 40 / 2 = 20 canvas units, 40 on screen; in single-axis modes it becomes
			// a 10-unit strip spanning the canvas.
			double adjustmentFactor = GetZoomAdjustmentFactor();

			_cursorHorizontal.StrokeThickness = CURSOR_THICKNESS / adjustmentFactor;
			_cursorVertical.StrokeThickness = CURSOR_THICKNESS / adjustmentFactor;

			switch (CursorMode)
			{
				case CursorMode.All:
					_cursorThumb.Width = CURSOR_THUMB_SIZE / adjustmentFactor;
					_cursorThumb.Height = CURSOR_THUMB_SIZE / adjustmentFactor;
					break;
				case CursorMode.VerticalOnly:
					_cursorThumb.Height = 10 / adjustmentFactor;
					_cursorThumb.Width = _canvas.Width;
					break;
				case CursorMode.HorizontalOnly:
					_cursorThumb.Width = 10 / adjustmentFactor;
					_cursorThumb.Height = _canvas.Height;
					break;
			}

			// Overlays get the same factor so their own stroke sizes can follow the zoom.
			foreach (KeyValuePair<BeamDisplayOverlay, IBeamDisplayOverlayShapeHelper> overlay in _overlays)
			{
				overlay.Value.UpdateAdjustmentFactor(adjustmentFactor);
			}
		}

		private void SetColorBarToGradient(DrawingImage colorBarGradientBrush)
		{
			// Only one colour bar form is exposed at a time.
			ColorBarEntries = null;
			ColorBarDrawingImage = colorBarGradientBrush;
		}

		private void SetColorBarToText(IReadOnlyList<ColorBarEntry> colorBarEntries)
		{
			ColorBarEntries = colorBarEntries;
			ColorBarDrawingImage = null;
		}

		private void SetCursorPosition(Point? point)
		{
			// Does nothing until the template has created the cursor parts and a frame has created
			// a monitor.
			if (_cursorVertical == null || _cursorHorizontal == null || _cursorThumb == null || _monitor == null)
			{
				return;
			}

			// A null position hides every cursor part; the next non-null position shows them again
			// through SetCursorVisibility.
			if (point == null)
			{
				HideCursor();
				return;
			}

			// Set location of the cursor's axis.
			double x = !double.IsNaN(point.Value.X) ? point.Value.X : 0;
			_cursorVertical.X1 = x;
			_cursorVertical.Y1 = 0;
			_cursorVertical.X2 = x;
			_cursorVertical.Y2 = _canvas.Height;

			double y = !double.IsNaN(point.Value.Y) ? point.Value.Y : 0;
			_cursorHorizontal.X1 = 0;
			_cursorHorizontal.Y1 = y;
			_cursorHorizontal.X2 = _canvas.Width;
			_cursorHorizontal.Y2 = y;

			// Account for zoom.
			double multiple = Math.Abs(_monitor.Zoom) < double.Epsilon ? 1 : _monitor.Zoom;

			// Set the location of the cursor thumb.
			double cursorThumbSizeOffset = CURSOR_THUMB_SIZE / multiple / 2;
			// The thumb is centred on the cursor. In All mode at zoom 2 the offset is 40 / 2 / 2 =
			// 10, and the 20-unit square sits 10 left and up of the point. In VerticalOnly the
			// strip is 10 / 2 = 5 high and the offset / 4 is 2.5, half its height; HorizontalOnly
			// does the same along X.
			switch (CursorMode)
			{
				case CursorMode.All:
					Canvas.SetLeft(_cursorThumb, x - cursorThumbSizeOffset);
					Canvas.SetTop(_cursorThumb, y - cursorThumbSizeOffset);
					break;
				case CursorMode.VerticalOnly:
					Canvas.SetTop(_cursorThumb, y - cursorThumbSizeOffset / 4);
					break;
				case CursorMode.HorizontalOnly:
					Canvas.SetLeft(_cursorThumb, x - cursorThumbSizeOffset / 4);
					break;
			}

			SetCursorVisibility();
		}

		private void SetCursorVisibility()
		{
			if (_cursorThumb == null || _cursorHorizontal == null || _cursorVertical == null)
			{
				return;
			}

			// VerticalOnly shows only the horizontal line, since the cursor then moves vertically;
			// HorizontalOnly shows only the vertical line.
			switch (CursorMode)
			{
				case CursorMode.None:
					_cursorThumb.Visibility = Visibility.Collapsed;
					_cursorHorizontal.Visibility = Visibility.Collapsed;
					_cursorVertical.Visibility = Visibility.Collapsed;
					break;
				case CursorMode.All:
					_cursorThumb.Visibility = Visibility.Visible;
					_cursorHorizontal.Visibility = Visibility.Visible;
					_cursorVertical.Visibility = Visibility.Visible;
					break;
				case CursorMode.VerticalOnly:
					_cursorThumb.Visibility = Visibility.Visible;
					_cursorHorizontal.Visibility = Visibility.Visible;
					_cursorVertical.Visibility = Visibility.Collapsed;
					break;
				case CursorMode.HorizontalOnly:
					_cursorThumb.Visibility = Visibility.Visible;
					_cursorHorizontal.Visibility = Visibility.Collapsed;
					_cursorVertical.Visibility = Visibility.Visible;
					break;
			}
		}

		private void SetDefaultMouseCursor()
		{
			// The pan pointer appears only while a pan is actually possible, so it changes as zoom
			// reaches or leaves its minimum.
			Cursor = CanPan()
						 ? PanCursor
						 : Cursors.Arrow;
		}

		private void SetTransformPanLocation(Point location)
		{
			_panTransform.X = location.X;
			_panTransform.Y = location.Y;
		}

		private void SetTransformZoom(double zoom)
		{
			_zoomTransform.ScaleX = zoom;
			_zoomTransform.ScaleY = zoom;
		}

		private void ShowGridLines()
		{
			// Every grid line is first returned to the cache and the grid is rebuilt for the
			// current view.
			HideGridLines();

			// Get the bounds.
			Rect bounds = GetBeamDisplayBounds();

			// One line per whole unit from the floored left to the ceiled right edge: a view
			// covering X 10.4 to 20.6 draws vertical lines at 10 through 21, twelve lines.
			int left = (int)Math.Floor(bounds.Left),
				right = (int)Math.Ceiling(bounds.Right),
				top = (int)Math.Floor(bounds.Top),
				bottom = (int)Math.Ceiling(bounds.Bottom);

			double multiple = Math.Abs(_monitor.Zoom) < double.Epsilon ? 1 : _monitor.Zoom;
			// Two screen units thick at any zoom: at zoom 30 this is 2 / 30 canvas units.
			double adjustedGridSize = 2 / multiple;

			// Paint vertical lines.
			for (int x = left; x <= right; x++)
			{
				Line gridLine;

				if (_gridLinesCache.Count <= 0)
				{
					gridLine = new Line
							   {
								   StrokeThickness = GRID_LINE_THICKNESS,
								   Stroke = GridLineBrush
							   };
				}
				else
				{
					gridLine = _gridLinesCache.Pop();
				}

				gridLine.X1 = 0;
				gridLine.Y1 = 0;
				gridLine.X2 = 0;
				gridLine.Y2 = _canvas.ActualHeight;

				gridLine.StrokeThickness = adjustedGridSize;
				gridLine.Width = adjustedGridSize;
				gridLine.Height = _canvas.ActualHeight;

				// The line geometry is zero-length across, so its column is set by Canvas.SetLeft;
				// Z index 1 keeps it above the image and below the cursor.
				Canvas.SetLeft(gridLine, x);
				Canvas.SetTop(gridLine, 0);

				Panel.SetZIndex(gridLine, BACKGROUND_Z_INDEX);
				_canvas.Children.Add(gridLine);
				_gridLinesInUse.Add(gridLine);
			}

			// Paint horizontal lines.
			for (int y = top; y <= bottom; y++)
			{
				Line gridLine;

				if (_gridLinesCache.Count <= 0)
				{
					gridLine = new Line
							   {
								   StrokeThickness = GRID_LINE_THICKNESS,
								   Stroke = GridLineBrush
							   };
				}
				else
				{
					gridLine = _gridLinesCache.Pop();
				}

				gridLine.X1 = 0;
				gridLine.Y1 = 0;
				gridLine.X2 = _canvas.ActualWidth;
				gridLine.Y2 = 0;

				gridLine.Width = _canvas.ActualWidth;
				gridLine.Height = adjustedGridSize;

				// Horizontal lines span the canvas's actual width and are positioned by
				// Canvas.SetTop.
				Canvas.SetLeft(gridLine, 0);
				Canvas.SetTop(gridLine, y);

				Panel.SetZIndex(gridLine, BACKGROUND_Z_INDEX);
				_canvas.Children.Add(gridLine);
				_gridLinesInUse.Add(gridLine);
			}
		}

		private void SyncCursorPosition()
		{
			// A dragged or grouped override wins over the externally set position.
			SetCursorPosition(CursorOverridePosition ?? CursorPosition);
		}

		private void SyncFrameImageToCanvas(BeamDisplayParameters parameters,
											byte[] buffer,
											Action syncAction)
		{
			try
			{
				// Runs on the dispatcher under the same lock UpdateBeamDisplay uses to swap the
				// bitmap and palette.
				lock (_beamImageLock)
				{
					if (parameters == null || parameters.IsEmpty)
					{
						if (_canvas != null)
						{
							_canvas.Visibility = Visibility.Collapsed;
						}
					}
					else
					{
						int width = (int)parameters.DataRegion.Width;
						int height = (int)parameters.DataRegion.Height;

						// Before the first frame the canvas Width is NaN, the difference
						// comparison is false and sizeChanged is false; the null monitor covers
						// that first frame.
						bool sizeChanged = Math.Abs(_canvas.Width - width) > double.Epsilon ||
										   Math.Abs(_canvas.Height - height) > double.Epsilon;

						// A new frame size replaces the monitor, resetting pan and zoom to the new
						// monitor's starting state.
						if (_monitor == null || sizeChanged)
						{
							_canvas.Width = width;
							_canvas.Height = height;

							_canvas.Visibility = Visibility.Visible;

							_monitor = new PanZoomMonitor(width, height, MAX_PIXEL_SIZE);
							_monitor.SetViewPortSize(ActualWidth, ActualHeight);

							if (FixedViewArea != null)
							{
								_monitor.CenterOnFixedArea(FixedViewArea.Value);
							}

							SyncToPanZoomMonitor();
						}

						_canvas.Visibility = Visibility.Visible;
					}

					if (buffer != null && buffer.Length > 0)
					{
						// Pixels are written only when the bitmap matches this frame's size, with
						// Max(…, 1) as at creation; a frame queued before a resize is skipped
						// rather than written into a bitmap of another size.
						if (_currentBeamImage != null && parameters != null &&
							_currentBeamImage.PixelWidth == Math.Max((int)parameters.DataRegion.Width, 1) &&
							_currentBeamImage.PixelHeight == Math.Max((int)parameters.DataRegion.Height, 1))
						{
							_currentBeamImage.WritePixels(new Int32Rect(0, 0, _currentBeamImage.PixelWidth, _currentBeamImage.PixelHeight), buffer, _currentBeamImage.BackBufferStride, 0);
						}
					}
					else
					{
						// Clear the image
						_currentBeamImage.Clear();
					}

					// Assigning the Source only when it differs avoids re-setting the image on
					// every frame.
					if (_beamImage != null && _beamImage.Source != _currentBeamImage)
					{
						_beamImage.Source = _currentBeamImage;
					}

					// Runs the colour bar update here, on the dispatcher, because it sets
					// dependency properties.
					syncAction();

					IBeamDisplayPositionNotifiable listener = PositionListener;
					if (listener != null)
					{
						// The listener receives null for empty frames or when the mouse is not
						// over the canvas, otherwise the current mouse position in canvas
						// coordinates.
						Point? position = (parameters == null ||
										   parameters.IsEmpty ||
										   !(_canvas?.IsMouseOver ?? false))
											  ? (Point?)null
											  : Mouse.GetPosition(_canvas);
						listener.HandleMousePosition(position);
					}

					SetDefaultMouseCursor();
				}
			}
			finally
			{
                // Runs whatever happened above, handing the rented buffer back to the shared pool.
                ArrayPool<byte>.Shared.Return(buffer);
			}
		}

		private static void SyncOverrideCursorWithGroupedDisplays(TwoDimensionalBeamDisplay source,
																  Point? overrideCursorPosition)
		{
			string group = source.SyncedCursorGroup;
			if (string.IsNullOrEmpty(group))
			{
				return;
			}

			if (SyncedCursorGroups.TryGetValue(group,
											   out List<WeakReference<TwoDimensionalBeamDisplay>> displays))
			{
				// Loaded peers other than the source receive the same override; their coercion
				// clamps it to their own bounds.
				displays.ForEach(display =>
				{
					if (display.TryGetTarget(out TwoDimensionalBeamDisplay aDisplay) &&
						!ReferenceEquals(source, aDisplay))
					{
						if (aDisplay.IsLoaded)
						{
							aDisplay.CursorOverridePosition = overrideCursorPosition;
						}
					}
				});
			}
		}

		private static void SyncPanWithGroupedDisplays(TwoDimensionalBeamDisplay source)
		{
			string group = source.SyncedPanZoomGroup;
			if (string.IsNullOrEmpty(group))
			{
				return;
			}

			if (SyncedPanZoomGroups.TryGetValue(group,
												out List<WeakReference<TwoDimensionalBeamDisplay>> displays))
			{
				displays.ForEach(display =>
				{
					if (display.TryGetTarget(out TwoDimensionalBeamDisplay aDisplay) &&
						!ReferenceEquals(source, aDisplay))
					{
						if (aDisplay.IsLoaded)
						{
							// Peers pan to the source's absolute pan location, not by the same
							// delta.
							aDisplay.PanToLocation(source._monitor.PanLocation);
						}
					}
				});
			}
		}

		private void SyncToPanZoomMonitor()
		{
			if (_monitor == null)
			{
				return;
			}

			double zoom = _monitor.Zoom;
			Point panPosition = _monitor.PanLocation;

			// SetCurrentValue updates ZoomLevel without replacing a binding set on it.
			SetCurrentValue(ZoomLevelProperty, zoom);

			// Transforms are updated first; the grid, sizes and cursor that follow all depend on
			// the new zoom.
			SetTransformZoom(zoom);
			SetTransformPanLocation(panPosition);

			// With the default threshold 25, grid lines appear from zoom above 25 and vanish at 25
			// or below.
			if (zoom > GridLineVisibilityThreshold)
			{
				ShowGridLines();
			}
			else
			{
				HideGridLines();
			}

			SetAdjustedControlSizes();
			SyncCursorPosition();
		}

		private static void SyncZoomWithGroupedDisplays(TwoDimensionalBeamDisplay source)
		{
			string group = source.SyncedPanZoomGroup;
			if (string.IsNullOrEmpty(group))
			{
				return;
			}

			// Zoom and pan are read together so peers land on the same view; without a source
			// monitor nothing is sent.
			double? zoom = source._monitor?.Zoom;
			Point? pan = source._monitor?.PanLocation;

			if (zoom == null)
			{
				return;
			}

			if (SyncedPanZoomGroups.TryGetValue(group,
												out List<WeakReference<TwoDimensionalBeamDisplay>> displays))
			{
				displays.ForEach(display =>
				{
					if (display.TryGetTarget(out TwoDimensionalBeamDisplay aDisplay) &&
						!ReferenceEquals(source, aDisplay))
					{
						if (aDisplay.IsLoaded)
						{
							aDisplay.ZoomToLevel(zoom.Value, pan.Value);
						}
					}
				});
			}
		}

		private void UpdateBeamDisplay(BeamDisplayParameters parameters, bool checkTimeStamp)
		{
			// Callers are StreamToDisplay on any thread, and the palette and colour bar replays on
			// the thread pool with checkTimeStamp true.
			_log?.Begin();

			if (checkTimeStamp && _currentDisplay != null)
			{
				// A replay passes _currentDisplay itself, so equal timestamps let it through; only
				// a frame strictly older than the current one is dropped.
				if (parameters?.TimeStamp != null && 
					parameters.TimeStamp.Value < _currentDisplay.TimeStamp)
				{
					// Drop this frame, it's old data.
					return;
				}
			}

			_currentDisplay = parameters;

			// An empty or null frame drops the bitmap and clears the image source, inline when
			// allowed, otherwise on the dispatcher.
			if (parameters == null || parameters.IsEmpty)
			{
				// Replace the writable bitmap source with null to clear the image.
				lock (_beamImageLock)
				{
					_currentBeamImage = null;
				}

				if (SyncFrameInline && Dispatcher.CheckAccess())
				{
					_beamImage.Source = null;
				}
				else
				{
					// Because we will be replacing the bitmap source, we need to instead replace the image source.
					Dispatcher.InvokeAsync(() =>
					{
						_beamImage.Source = null;
						return _beamImage.Source;
					});
				}
				return;
			}

			int width = (int)parameters.DataRegion.Width;
			int height = (int)parameters.DataRegion.Height;
			WriteableBitmap bitmap = null;

			// WriteableBitmap belongs to the dispatcher thread, so a new one is created there with
			// a blocking Invoke; each side is at least 1 because a bitmap needs one pixel per
			// side.
			if (_currentBeamImage == null || _currentBeamImageHeight != height || _currentBeamImageWidth != width)
			{
				// The image is empty or differs from the current image, so we need a new one.
				Dispatcher.Invoke(() => bitmap = CreateBitmap(Math.Max(width, 1), Math.Max(height, 1)));
				_currentBeamImageHeight = height;
				_currentBeamImageWidth = width;
			}
			else
			{
				bitmap = _currentBeamImage;
			}

            // Four bytes per pixel: a 100 by 50 frame rents at least 20,000 bytes, and the pool
            // may hand back a longer array.
            byte[] rentedBitmapBuffer = _sharedBitmapPool.Rent(width * height * 4);
            ColorPalette newPalette = BuildNewFrameImage(parameters, rentedBitmapBuffer);
			// The colour bar action is built here with the new palette and runs later on the
			// dispatcher.
			var updateAction = GetColorBarUpdateAction(_colorBarStyle, newPalette, parameters.IntensityTranslator);

			// The bitmap and palette are swapped together under the lock, so the dispatcher never
			// sees a new bitmap with an old palette.
			lock (_beamImageLock)
			{
				_currentBeamImage = bitmap;
				_palette = newPalette;
			}
			if (SyncFrameInline && Dispatcher.CheckAccess())
			{
				SyncFrameImageToCanvas(parameters, rentedBitmapBuffer, updateAction);
			}
			else
			{
				QueueFrameImageSyncToCanvas(parameters, rentedBitmapBuffer, updateAction);
			}

			_log?.End();
        }

		private void UpdateColorBar()
		{
			// The style is copied on the UI thread before the replay, which reads only the copy.
			_colorBarStyle = ColorBarStyle;
			// Replays the last frame on the thread pool so the new colour bar style is built with
			// its data.
			Task.Run(() =>
			{
				if (_currentDisplay != null)
				{
					UpdateBeamDisplay(_currentDisplay, true);
				}
			}).Forget();
		}

		private void UpdatePalette(ColorPaletteType colorPaletteType)
		{
			// Resetting _palette lets a later scheme change trigger a rebuild even before the
			// replay has stored a new palette.
			if (_palette == null || _palette.Type != colorPaletteType)
			{
				_palette = null;
				_colorPaletteType = colorPaletteType;

				Task.Run(() =>
				{
					if (_currentDisplay != null)
					{
						UpdateBeamDisplay(_currentDisplay, true);
					}
				}).Forget();
			}
		}

		private static void WhenTraceIdChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is TwoDimensionalBeamDisplay display))
			{
				return;
			}

			// Same rebuild as on Loaded, but driven by the inherited trace id property; an empty
			// id leaves the control without an event source.
			display._log?.Dispose();
			display._log = null;

			var traceId = e.NewValue as string;

			if (string.IsNullOrEmpty(traceId))
			{
				return;
			}

			display._log = DisplayEventSource.Log.NewBeamDisplayEventSource(display.GetType().Name + "-" + traceId);
		}

		private void ZoomByDelta(ZoomDelta delta)
		{
			if (_monitor == null)
			{
				return;
			}

			// After zooming the default pointer is recomputed, since reaching minimum zoom turns
			// panning off.
			_monitor.ZoomByDelta(delta);
			SyncToPanZoomMonitor();

			SetDefaultMouseCursor();
		}

		private void ZoomToLevel(double level, Point? panLocation)
		{
			if (_monitor == null)
			{
				return;
			}

			// Zoom is set before the pan, so the pan location is applied at the new zoom.
			_monitor.SetZoom(level);
			if (panLocation != null)
			{
				_monitor.PanToLocation(panLocation.Value);
			}
			SyncToPanZoomMonitor();

			SetDefaultMouseCursor();
		}

		static TwoDimensionalBeamDisplay()
		{
			// Read-only keys must be registered before their DependencyProperty fields are read
			// from them further down.
			ZoomMultiplierProperty = DependencyProperty.Register(
				"ZoomMultiplier", typeof(double), typeof(TwoDimensionalBeamDisplay),
				new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null,
											  OnCoerceZoomMultiplier));
			PositionUnderMousePropertyKey = DependencyProperty.RegisterReadOnly(
				"PositionUnderMouse", typeof(Point?), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnPositionUnderMouseChanged));

			CursorOverridePositionPropertyKey = DependencyProperty.RegisterReadOnly(
				"CursorOverridePosition", typeof(Point?), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnCursorOverridePositionChanged, OnCoerceCursorOverridePosition));

			ColorPaletteSchemeProperty = DependencyProperty.Register(
				"ColorPaletteScheme", typeof(ColorPaletteType), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(ColorPaletteType.Viridis, OnColorPaletteChanged));
			PositionListenerProperty = DependencyProperty.Register(
				"PositionListener", typeof(IBeamDisplayPositionNotifiable), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnPositionListenerChanged));
			ZoomLevelProperty = DependencyProperty.Register(
				"ZoomLevel", typeof(double), typeof(TwoDimensionalBeamDisplay),
				new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
											  OnZoomLevelChanged, OnCoerceZoomLevel));
			OverlaysProperty = DependencyProperty.Register(
				"Overlays", typeof(IEnumerable<BeamDisplayOverlay>), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnOverlaysChanged));
			ImageStreamerProperty = DependencyProperty.Register(
				"ImageStreamer", typeof(IBeamDisplayImageStreamer), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnImageStreamerChanged));
			CursorModeProperty = DependencyProperty.Register(
				"CursorMode", typeof(CursorMode), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(CursorMode.All, OnCursorModeChanged));
			AnimateCursorWhenMovingProperty = DependencyProperty.Register(
				"AnimateCursorWhenMoving", typeof(bool), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(true));
			SwapCursorMouseCursorProperty = DependencyProperty.Register(
				"SwapCursorMouseCursor", typeof(bool), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(false));
			SyncedCursorGroupProperty = DependencyProperty.Register(
				"SyncedCursorGroup", typeof(string), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnSyncedCursorGroupChanged));
			SyncedPanZoomGroupProperty = DependencyProperty.Register(
				"SyncedPanZoomGroup", typeof(string), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnSyncedPanZoomGroupChanged));
			EmptyFrameFillProperty = DependencyProperty.Register(
				"EmptyFrameFill", typeof(Color), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(Colors.SlateGray, OnEmptyFrameFillProperty));
			AllowPanningProperty = DependencyProperty.Register(
				"AllowPanning", typeof(bool), typeof(TwoDimensionalBeamDisplay), new PropertyMetadata(true));
			AllowZoomingProperty = DependencyProperty.Register(
				"AllowZooming", typeof(bool), typeof(TwoDimensionalBeamDisplay), new PropertyMetadata(true));
			FixedViewAreaProperty = DependencyProperty.Register(
				"FixedViewArea", typeof(Rect?), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null, OnFixedViewAreaChanged));

			MaxColorBarEntriesProperty = DependencyProperty.Register(
				"MaxColorBarEntries", typeof(int), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(16, OnMaxColorBarEntriesChanged));

			ColorBarStyleProperty = DependencyProperty.Register(
				"ColorBarStyle", typeof(ColorBarStyle), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(ColorBarStyle.Off, OnColorBarStyleChanged));

			ColorBarEntriesPropertyKey = DependencyProperty.RegisterReadOnly(
				"ColorBarEntries", typeof(IReadOnlyList<ColorBarEntry>), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null));

			HoverEntryPropertyKey = DependencyProperty.RegisterReadOnly(
				"HoverEntry", typeof(ColorBarEntry), typeof(TwoDimensionalBeamDisplay), new PropertyMetadata(null));

			HoverEntryProperty = HoverEntryPropertyKey.DependencyProperty;

			ColorBarEntriesProperty = ColorBarEntriesPropertyKey.DependencyProperty;
			ColorBarDrawingImageImagePropertyKey = DependencyProperty.RegisterReadOnly(
				"ColorBarDrawingImage", typeof(DrawingImage), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(null));

			GridLineVisibilityThresholdProperty = DependencyProperty.Register(
				"GridLineVisibilityThreshold", typeof(int), typeof(TwoDimensionalBeamDisplay),
				new PropertyMetadata(25, OnGridLineVisibilityThresholdChanged, CoerceGridLineVisibilityThreshold));

			ColorBarDrawingImageProperty = ColorBarDrawingImageImagePropertyKey.DependencyProperty;

			PositionUnderMouseProperty = PositionUnderMousePropertyKey.DependencyProperty;
			CursorOverridePositionProperty = CursorOverridePositionPropertyKey.DependencyProperty;

			// Makes the control look up its default style, and with it the template providing
			// PART_Host and PART_ColorBar, by its own type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TwoDimensionalBeamDisplay),
													 new FrameworkPropertyMetadata(
														 typeof(TwoDimensionalBeamDisplay)));

			// Attaches WhenTraceIdChanges to the shared trace id property for this control type
			// only.
			ControlTrace.TraceIdProperty.OverrideMetadata(typeof(TwoDimensionalBeamDisplay),
														  new PropertyMetadata(WhenTraceIdChanges));
		}

		/// <summary>
		/// Sizes in screen units; the cursor thickness and thumb size are divided by the zoom
		/// factor so they stay constant on screen.
		/// </summary>
		private const int CURSOR_THICKNESS = 3;
		private const int CURSOR_THUMB_SIZE = 40;
		/// <summary>
		/// Passed to every new PanZoomMonitor.
		/// </summary>
		private const int MAX_PIXEL_SIZE = 120;
		private const double CURSOR_OPACITY = 0.9;
		private const int GRID_LINE_THICKNESS = 2;
		/// <summary>
		/// A standard mouse wheel notch reports a delta of 120, so one notch maps to one
		/// ZoomMultiplier step.
		/// </summary>
		private const double MOUSE_WHEEL_SENSITIVITY = 120;
		/// <summary>
		/// Stacking order on the canvas; the thumb has the highest index so it receives mouse input
		/// first.
		/// </summary>
		private const int DISPLAY_Z_INDEX = 0,
						  BACKGROUND_Z_INDEX = 1,
						  OVERLAY_Z_INDEX = 2,
						  MOUSE_ENABLED_Z_INDEX = 3;
		private const int BITMAP_DPI = 96;

		/// <summary>
		/// Static and keyed by group name, so every instance in the process shares these groups;
		/// weak references keep group membership from holding displays alive.
		/// </summary>
		private static readonly Dictionary<string, List<WeakReference<TwoDimensionalBeamDisplay>>>
			SyncedCursorGroups = new Dictionary<string, List<WeakReference<TwoDimensionalBeamDisplay>>>();

		private static readonly Dictionary<string, List<WeakReference<TwoDimensionalBeamDisplay>>>
			SyncedPanZoomGroups = new Dictionary<string, List<WeakReference<TwoDimensionalBeamDisplay>>>();

		private static readonly Cursor CursorAllMouseCursor =
										   LoadCursorFromResource(Images.Resource.all_cursor),
									   CursorUpDownMouseCursor =
										   LoadCursorFromResource(Images.Resource.up_down_cursor),
									   CursorLeftRightMouseCursor =
										   LoadCursorFromResource(Images.Resource.left_right_cursor);

		private static readonly Brush CursorLineBrush = Brushes.White,
									  GridLineBrush = Brushes.White;

		/// <summary>
		/// Registered by its field initializer, which runs before the static constructor body,
		/// unlike the other properties.
		/// </summary>
		public static readonly DependencyProperty CursorPositionProperty = DependencyProperty.Register(
			"CursorPosition", typeof(Point?), typeof(TwoDimensionalBeamDisplay),
			new PropertyMetadata(null, OnCursorPositionChanged));

		public static readonly DependencyProperty ZoomMultiplierProperty;

		internal static readonly DependencyPropertyKey PositionUnderMousePropertyKey;

		internal static readonly DependencyPropertyKey CursorOverridePositionPropertyKey;

		public static readonly DependencyProperty ColorPaletteSchemeProperty;

		public static readonly DependencyProperty PositionListenerProperty;

		public static readonly DependencyProperty ZoomLevelProperty;

		public static readonly DependencyProperty OverlaysProperty;

		public static readonly DependencyProperty ImageStreamerProperty;

		public static readonly DependencyProperty CursorModeProperty;

		public static readonly DependencyProperty AnimateCursorWhenMovingProperty;

		public static readonly DependencyProperty SwapCursorMouseCursorProperty;

		public static readonly DependencyProperty SyncedCursorGroupProperty;

		public static readonly DependencyProperty SyncedPanZoomGroupProperty;

		public static readonly DependencyProperty EmptyFrameFillProperty;

		public static readonly DependencyProperty AllowPanningProperty,
												  AllowZoomingProperty;

		public static readonly DependencyProperty FixedViewAreaProperty;

		public static readonly DependencyProperty MaxColorBarEntriesProperty;

		public static readonly DependencyProperty ColorBarStyleProperty;

		private static readonly DependencyPropertyKey ColorBarEntriesPropertyKey;

		private static readonly DependencyPropertyKey HoverEntryPropertyKey;

		public static readonly DependencyProperty HoverEntryProperty;

		public static readonly DependencyProperty ColorBarEntriesProperty;

		internal static readonly DependencyPropertyKey ColorBarDrawingImageImagePropertyKey;

		public static readonly DependencyProperty GridLineVisibilityThresholdProperty;
		
		public static readonly DependencyProperty ColorBarDrawingImageProperty;

		public static readonly DependencyProperty PositionUnderMouseProperty;

		public static readonly DependencyProperty CursorOverridePositionProperty;
	}
}
