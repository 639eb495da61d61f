/*
 * Drives a LightningChart XY view for a profile series. It configures axes, pan/zoom and event
 * hooks, then keeps the axis ranges aligned with the data bounds that a subclass reports through
 * FindBoundsOfData. The public setters store auto-range, auto-scale, fit-mode or fixed-bound state
 * and then call SetChartRange, which picks a bounding mode and applies it in UpdateChartBounds. A
 * user pan or zoom stores the X range in _chartRange, which overrides data and fixed bounds until
 * it is cleared. Axis range handlers republish VisibleBounds and DataBounds as events, and size
 * changes are held until after the next render.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views;
using Arction.Wpf.Charting.Views.ViewXY;

using EvsaLix.UI.Adapters;
using EvsaLix.UI.ProfileDisplay;
using EvsaLix.UI.Themes;

namespace EvsaLix.UI.Charts
{
	/// <summary>
	/// Subclasses provide the data extent through FindBoundsOfData and may override UpdateYAxis and
	/// the margin handler.
	/// </summary>
	internal abstract class SeriesLightningChartVisualUpdater : LightningChartVisualUpdater
	{
		private static readonly Cursor PanCursor = MouseCursorHelper.LoadCursorFromResource(EvsaLix.UI.Images.Resource.pan);
		private static readonly Cursor PanActiveCursor
			= MouseCursorHelper.LoadCursorFromResource(EvsaLix.UI.Images.Resource.pan_left_right_active);

		private static readonly Cursor PanActiveCursorDark
			= MouseCursorHelper.LoadCursorFromResource(EvsaLix.UI.Images.Resource.pan_left_right_active_dark);

		private bool _autoScale;
		/// <summary>
		/// Held X range from a user zoom/pan or from SetAutoRange(false). When it is null, X
		/// follows fixed or data bounds, and IsAtMinZoom reports true.
		/// </summary>
		private RangeInfo? _chartRange;
		private ProfileFitMode _fitMode;
		private ChartBounds _fixedBounds;
		/// <summary>
		/// Last non-null data bounds seen by SetChartRange. Pan and zoom are cancelled while it is
		/// null, and user ranges are clamped to it afterwards.
		/// </summary>
		private ChartBounds _lastBounds;
		/// <summary>
		/// Pending size change, raised once by AfterChartRenders and then cleared.
		/// </summary>
		private SizeChangedEventArgs _lastSizeChangedArgs;

		protected SeriesLightningChartVisualUpdater(LightningChart chart)
			: base(chart)
		{
		}

		public Action ZoomChange { get; set; }

		public bool IsAtMinZoom => !_chartRange.HasValue;

		public Thickness ViewXYMargin { get; private set; }

		public ChartBounds DataBounds { get; private set; }

		public ChartBounds VisibleBounds { get; private set; }

		public event EventHandler<SizeChangedEventArgs> ChartSizeChanged;

		public event EventHandler<ChartBoundsEventArgs> DataBoundsChanged;

		public Point GetCoordinatesForValue(ProfileValue profileValue)
		{
			return UseChart(c =>
			{
				// Uses only the first X and Y axes. X goes through the double-precision conversion
				// and Y through the plain one.
				double x = c.ViewXY.XAxes[0].ValueToCoordD(profileValue.Position, true);
				double y = c.ViewXY.YAxes[0].ValueToCoord(profileValue.Intensity, true);

				return new Point(x, y);
			});
		}

		public ProfileValue GetValueForCoordinates(Point coordinates)
		{
			return UseChart(c =>
			{
				var axisX = c.ViewXY.XAxes[0];
				var axisY = c.ViewXY.YAxes[0];

				double xValue;
				// The fractional part of X is interpolated between the two neighbouring whole
				// pixels. For example, X = 10.4 gives value(10) + |value(11) - value(10)| * 0.4.
				// For negative X, such as -2.3, the second pixel is -3 and the fraction is -0.3.
				double xDifference = coordinates.X - (int)coordinates.X;

				if (Math.Abs(xDifference) > 0)
				{
					int xValueSecond = coordinates.X < 0d ? (int)(coordinates.X - 1) : (int)(coordinates.X + 1);
					int xValueFirst = (int)(coordinates.X);

					axisX.CoordToValue(xValueFirst, out double xValueAtCoordFirst);
					axisX.CoordToValue(xValueSecond, out double xValueAtCoordSecond);

					xValue = xValueAtCoordFirst +
							 (Math.Abs(xValueAtCoordSecond - xValueAtCoordFirst) * xDifference);
				}
				else if (!axisX.CoordToValue((int)(coordinates.X), out xValue))
					return new ProfileValue();

				if (!axisY.CoordToValue((float)(coordinates.Y), out double yValue))
					return new ProfileValue();

				return new ProfileValue(xValue, yValue);
			});
		}

		/// <summary>
		/// Passing true drops any held range. Passing false freezes the current data X extent only
		/// when no range is held, so an existing zoom is kept; a missing MinX or MaxX becomes 0.
		/// </summary>
		public void SetAutoRange(bool autoRange)
		{
			if (autoRange)
			{
				_chartRange = null;
			}
			else if (!_chartRange.HasValue)
			{
				var bounds = FindBoundsOfData();

				if (bounds != null)
					_chartRange = new RangeInfo {CurrentMin = bounds.MinX.GetValueOrDefault(), CurrentMax = bounds.MaxX.GetValueOrDefault()};
			}

			SetChartRange();
		}

		public void SetAutoScale(bool autoScale)
		{
			_autoScale = autoScale;
			SetChartRange();
		}

		/// <summary>
		/// Logarithmic shows the minor grid, while linear keeps minor ticks but hides the minor
		/// grid. The mode is stored before re-ranging so GetCurrentBoundingMode sees it.
		/// </summary>
		public void SetFitMode(ProfileFitMode fitMode)
		{
			UseChart(chart =>
			{
				if (fitMode == ProfileFitMode.Logarithmic)
				{
					chart.ViewXY.YAxes[0].ScaleType = ScaleType.Logarithmic;
					chart.ViewXY.YAxes[0].MinorDivTickStyle.Visible = true;
					chart.ViewXY.YAxes[0].MinorGrid.Visible = true;
				}
				else
				{
					chart.ViewXY.YAxes[0].ScaleType = ScaleType.Linear;
					chart.ViewXY.YAxes[0].MinorDivTickStyle.Visible = true;
					chart.ViewXY.YAxes[0].MinorGrid.Visible = false;
				}

				_fitMode = fitMode;
				SetChartRange();
			});
		}

		public void SetFixedBounds(ChartBounds bounds)
		{
			_fixedBounds = bounds;
			SetChartRange();
		}

		public void SetXAxisText(string text) => UseChart(chart => chart.ViewXY.XAxes[0].Title.Text = text);

		public void SetYAxisText(string text) => UseChart(chart => chart.ViewXY.YAxes[0].Title.Text = text);

		public event EventHandler<ChartMarginEventArgs> ViewXYMarginChanged;

		public event EventHandler<ChartBoundsEventArgs> VisibleBoundsChanged;

		protected override void ConfigureChart(LightningChart chart)
		{
			base.ConfigureChart(chart);

			chart.ChartName = string.Empty;

			chart.Title.Visible = false;

			ViewXY viewXY = chart.ViewXY;
			viewXY.ZoomPanOptions.DevicePrimaryButtonAction = UserInteractiveDeviceButtonAction.LPan;
			viewXY.ZoomPanOptions.DeviceSecondaryButtonAction = UserInteractiveDeviceButtonAction.Zoom;
			viewXY.ZoomPanOptions.WheelZooming = WheelZooming.Default;
			viewXY.ZoomPanOptions.CtrlEnabled = false;
			viewXY.ZoomPanOptions.AltEnabled = false;

			viewXY.AxisLayout.XAxisTitleAutoPlacement = true;
			viewXY.AxisLayout.YAxisTitleAutoPlacement = true;
			viewXY.AxisLayout.AutoAdjustMargins = true;
			viewXY.AxisLayout.AxisGridStrips = XYAxisGridStrips.Both;

			AxisX axisX = viewXY.XAxes[0];
			axisX.AllowUserInteraction = true;
			axisX.PanningEnabled = true;
			axisX.ValueType = AxisValueType.Number;
			axisX.AutoFormatLabels = true;
			axisX.LabelsFont = new WpfFont(12d);
			axisX.MajorGrid.Pattern = (LinePattern)(-1);
			axisX.Title.DistanceToAxis = 0;
			axisX.Title.Font = new WpfFont(13d);
			axisX.Title.Shadow.Style = TextShadowStyle.None;
			axisX.Title.Text = UI.SPResource.Position;
			axisX.Title.AllowUserInteraction = false;

			AxisY axisY = viewXY.YAxes[0];
			axisY.AllowUserInteraction = false;
			axisY.PanningEnabled = false;
			axisY.ValueType = AxisValueType.Number;
			axisY.AutoFormatLabels = true;
			axisY.LabelsFont = new WpfFont(12d);
			axisY.MajorGrid.Pattern = (LinePattern)(-1);
			axisY.Title.DistanceToAxis = 0;
			axisY.Title.Font = new WpfFont(13d);
			axisY.Title.Shadow.Style = TextShadowStyle.None;
			axisY.Title.Text = UI.SPResource.Raw;
			axisY.Title.Angle = 90;
			axisY.Title.AllowUserInteraction = false;

			// The range handlers are attached before the initial bounds are published below from
			// the axes' current limits.
			axisX.RangeChanged += WhenXRangeChanges;
			axisY.RangeChanged += WhenYRangeChanges;

			UpdateVisibleBounds(new ChartBounds(axisX.Minimum, axisX.Maximum, axisY.Minimum, axisY.Maximum));
			UpdateDataBounds(new ChartBounds(axisX.Minimum, axisX.Maximum, axisY.Minimum, axisY.Maximum));

			chart.ViewXY.Zoomed += WhenChartIsZoomed;
			chart.ViewXY.Panned += WhenChartIsPanned;
			chart.ViewXY.BeforeZooming += WhenChartIsAboutToZoom;
			chart.ViewXY.BeforePanning += WhenChartIsAboutToPan;
			// Cursor changes are made by SetMouseCursor through Mouse.OverrideCursor, driven by
			// the mouse handlers hooked next.
			chart.Options.AllowInternalCursorChange = false;

			chart.MouseEnter += WhenMouseEntersChart;
			chart.MouseLeave += WhenMouseLeavesChart;
			chart.PreviewMouseLeftButtonDown += WhenMouseLeftButtonIsDown;
			chart.PreviewMouseLeftButtonUp += WhenMouseLeftButtonIsUp;

			chart.ViewXY.MarginsChanged += OnViewXYMarginsChanged;

			chart.SizeChanged += WhenChartSizeChanges;
			chart.AfterRendering += AfterChartRenders;
		}

		private void AfterChartRenders(object sender, AfterRenderingEventArgs e)
		{
			// The field is cleared before the event is raised, so a size change triggered by a
			// handler stays pending for the next render instead of being lost.
			if (!(_lastSizeChangedArgs is null))
			{
				var lastSizeChangedArgs = _lastSizeChangedArgs;
				_lastSizeChangedArgs = null;
				ChartSizeChanged?.Invoke(this, lastSizeChangedArgs);
			}
		}

		protected virtual void OnViewXYMarginsChanged(object sender, MarginsChangedEventArgs e)
		{
			// The chart reports margins in pixels; they are converted to device-independent units
			// before being stored and raised.
			ViewXYMargin = new Thickness(DpiHelper.PxToDip(e.NewMarginLeft, true),
				DpiHelper.PxToDip(e.NewMarginTop, false),
				DpiHelper.PxToDip(e.NewMarginRight, true),
				DpiHelper.PxToDip(e.NewMarginBottom, false));

			ViewXYMarginChanged?.Invoke(this, new ChartMarginEventArgs(ViewXYMargin));
		}

		/// <summary>
		/// Does nothing after disposal. If the subclass finds no data, the 0–10 default box is
		/// applied and _lastBounds keeps its previous value.
		/// </summary>
		protected void SetChartRange()
		{
			if (IsDisposed)
				return;

			var bounds = FindBoundsOfData();
			if (bounds == null)
				bounds = GetDefaultBounds();
			else
				_lastBounds = bounds;

			UpdateChartBounds(bounds, GetCurrentBoundingMode(), _fixedBounds);
		}

		protected abstract ChartBounds FindBoundsOfData();

		/// <summary>
		/// Adds 1% headroom above the maximum, so min 0 and max 200 gives 0–202. The range is reset
		/// only when the maximum moves by more than 0.0001 or the axis minimum is above the new
		/// minimum.
		/// </summary>
		protected virtual void UpdateYAxis(LightningChart chart, double min, double max)
		{
			var yAxis = chart.ViewXY.YAxes[0];
			double diff = max - min;
			var axisMaximum = max + diff / 100d;
			if (Math.Abs(yAxis.Maximum - axisMaximum) > 0.0001
				|| yAxis.Minimum > min)
				yAxis.SetRange(min, axisMaximum);
		}

		private static ChartBounds GetDefaultBounds() => new ChartBounds(0d, 10, 0d, 10);

		private static Cursor GetThemedPanActiveCursor() =>
			LightningChartVisualUpdater.PaperStyle != PaperStyle.Light ? PanActiveCursorDark : PanActiveCursor;

		/// <summary>
		/// Logarithmic fit takes priority over auto-scale; with neither, Y uses fixed bounds.
		/// </summary>
		private ChartBoundingMode GetCurrentBoundingMode()
		{
			if (_fitMode == ProfileFitMode.Logarithmic)
				return ChartBoundingMode.Logarithmic;

			if (!_autoScale)
				return ChartBoundingMode.Fixed;

			return ChartBoundingMode.Auto;
		}

		/// <summary>
		/// At minimum zoom the override is removed. Otherwise the pan cursor is shown, switching to
		/// the theme's active variant while the left button is held.
		/// </summary>
		private void SetMouseCursor()
		{
			if (IsAtMinZoom)
				Mouse.OverrideCursor = null;
			else
				Mouse.OverrideCursor = (Mouse.LeftButton == MouseButtonState.Pressed ? GetThemedPanActiveCursor() : PanCursor);
		}

		/// <summary>
		/// X priority is the held user range, then each side of fixedBounds, then data bounds, then
		/// the axis's current value. Y depends on the mode: Fixed prefers fixedBounds per side,
		/// Auto uses data bounds, and Logarithmic snaps to powers of ten.
		/// </summary>
		private void UpdateChartBounds(ChartBounds bounds, ChartBoundingMode boundingMode, ChartBounds fixedBounds)
		{
			UseChart(chart =>
			{
				var xAxis = chart?.ViewXY?.XAxes.FirstOrDefault();
				var yAxis = chart?.ViewXY?.YAxes.FirstOrDefault();

				if (xAxis is null || yAxis is null)
					return;

				double minX, maxX, minY, maxY;

				if (_chartRange.HasValue)
				{
					minX = _chartRange.Value.CurrentMin;
					maxX = _chartRange.Value.CurrentMax;
				}
				else
				{
					// For example, with fixedBounds null and data MinX 5, minX is 5. If both are
					// missing, the axis keeps its current minimum.
					minX = fixedBounds?.MinX ?? bounds.MinX ?? xAxis.Minimum;
					maxX = fixedBounds?.MaxX ?? bounds.MaxX ?? xAxis.Maximum;
				}

				xAxis.SetRange(minX, maxX);

				double currentMinY = bounds.MinY ?? yAxis.Minimum;
				double currentMaxY = bounds.MaxY ?? yAxis.Maximum;

				switch (boundingMode)
				{
					case ChartBoundingMode.Fixed:
						UpdateYAxis(chart, fixedBounds?.MinY ?? currentMinY, fixedBounds?.MaxY ?? currentMaxY);
						break;
					case ChartBoundingMode.Auto:
						UpdateYAxis(chart, currentMinY, currentMaxY);
						break;
					case ChartBoundingMode.Logarithmic:
						double minLog10Exponent = 1;

						// Rounds down to the largest power of ten not above the data minimum, e.g.
						// MinY = 350 gives 100; a minimum below 10 keeps 1.
						while (minLog10Exponent * 10 <= bounds.MinY)
							minLog10Exponent *= 10;

						double maxLog10Exponent = 1;

						// Rounds the data maximum up to a power of ten, e.g. MaxY = 350
						// gives 1000; a null bound compares false and leaves 1.
						while (maxLog10Exponent < bounds.MaxY)
							maxLog10Exponent *= 10;

						// The power of ten derived from MinY is passed as the axis minimum and the
						// one from MaxY as the maximum.
						yAxis.SetRange(minLog10Exponent, maxLog10Exponent);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(boundingMode), boundingMode, null);
				}
			});
		}

		private void UpdateDataBounds(ChartBounds bounds)
		{
			DataBounds = bounds;
			DataBoundsChanged?.Invoke(this, new ChartBoundsEventArgs(bounds));
		}

		private void UpdateVisibleBounds(ChartBounds bounds)
		{
			VisibleBounds = bounds;
			VisibleBoundsChanged?.Invoke(this, new ChartBoundsEventArgs(bounds));
		}

		/// <summary>
		/// Cancels a pan before any data bounds have been seen, or when the new X range would leave
		/// the last data bounds. A null side imposes no limit.
		/// </summary>
		private void WhenChartIsAboutToPan(object sender, BeforePanningXYEventArgs e)
		{
			var xRange = e.XRanges[0];

			if (_lastBounds == null || xRange.NewMin < _lastBounds.MinX && _lastBounds.MinX != null || xRange.NewMax > _lastBounds.MaxX && _lastBounds.MaxX != null)
				e.Cancel = true;
		}

		private void WhenChartIsAboutToZoom(object sender, BeforeZoomingXYEventArgs e)
		{
			if (_lastBounds == null)
				e.Cancel = true;
		}

		/// <summary>
		/// An empty range list clears the held range, returning the chart to minimum zoom.
		/// </summary>
		private void WhenChartIsPanned(object sender, PannedXYEventArgs e)
		{
			if (e.XRanges.Count == 0)
				_chartRange = null;
			else
				_chartRange = e.XRanges[0];
		}

		/// <summary>
		/// Stores the zoomed X range, then sorts out three cases. A zoom back to the full data
		/// extent clears it, a zoom past the data bounds is cancelled and the axis reset to
		/// _lastBounds, and any other zoom is kept. ZoomChange and the cursor update follow in all
		/// three cases.
		/// </summary>
		private void WhenChartIsZoomed(object sender, ZoomedXYEventArgs e)
		{
			if (e.XRanges.Count == 0)
			{
				_chartRange = null;
				return;
			}

			_chartRange = e.XRanges[0];

			double minX = _chartRange.Value.CurrentMin;
			double maxX = _chartRange.Value.CurrentMax;

			// Without data bounds, rendering is cancelled and the method returns early, so
			// ZoomChange is not raised and the stored range stays.
			if (_lastBounds == null)
			{
				e.CancelRendering = true;
				return;
			}

			// Missing bound sides compare as 0. Differences below double.Epsilon count as equal,
			// so the full extent counts as no zoom.
			if (Math.Abs((_lastBounds.MinX ?? 0d) - minX) < double.Epsilon && Math.Abs((_lastBounds.MaxX ?? 0d) - maxX) < double.Epsilon)
				_chartRange = null;
			else if (minX < _lastBounds.MinX && _lastBounds.MinX != null
					 || maxX > _lastBounds.MaxX && _lastBounds.MaxX != null)
			{
				e.CancelRendering = true;
				_chartRange = null;
				UseChart(chart =>
				{
					// Resetting to _lastBounds treats a missing side as 0.
					chart.ViewXY.XAxes[0].SetRange(_lastBounds.MinX.GetValueOrDefault(), _lastBounds.MaxX.GetValueOrDefault());
				});
			}

			ZoomChange?.Invoke();
			SetMouseCursor();
		}

		/// <summary>
		/// Only records the event. Several size changes before a render collapse into the latest
		/// one.
		/// </summary>
		private void WhenChartSizeChanges(object sender, SizeChangedEventArgs e)
		{
			_lastSizeChangedArgs = e;
		}

		private void WhenMouseEntersChart(object sender, MouseEventArgs e)
		{
			SetMouseCursor();
		}

		private void WhenMouseLeavesChart(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = null;
		}

		private void WhenMouseLeftButtonIsDown(object sender, MouseButtonEventArgs e)
		{
			SetMouseCursor();
		}

		private void WhenMouseLeftButtonIsUp(object sender, MouseButtonEventArgs e)
		{
			SetMouseCursor();
		}

		/// <summary>
		/// X ranges that go past the data bounds are ignored. Otherwise visible X is updated with
		/// the previous visible Y kept, and data bounds are republished.
		/// </summary>
		private void WhenXRangeChanges(object sender, RangeChangedEventArgs e)
		{
			double minX = e.NewMin;
			double maxX = e.NewMax;
			var chartBounds = FindBoundsOfData() ?? GetDefaultBounds();

			if (minX < chartBounds.MinX && chartBounds.MinX != null
				|| maxX > chartBounds.MaxX && chartBounds.MaxX != null)
				return;

			UpdateVisibleBounds(new ChartBounds(minX, maxX, VisibleBounds?.MinY, VisibleBounds?.MaxY));
			UpdateDataBounds(chartBounds);
		}

		/// <summary>
		/// Y ranges are always published with no clamping, keeping the previous visible X.
		/// </summary>
		private void WhenYRangeChanges(object sender, RangeChangedEventArgs e)
		{
			var minY = e.NewMin;
			var maxY = e.NewMax;
			var chartBounds = FindBoundsOfData() ?? GetDefaultBounds();

			UpdateVisibleBounds(new ChartBounds(VisibleBounds?.MinX, VisibleBounds?.MaxX, minY, maxY));
			UpdateDataBounds(chartBounds);
		}
	}
}
