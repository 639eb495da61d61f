/*
 * Draws beam cross-sections as stacked 3D surface discs in a LightningChart, one
 * SurfaceMeshSeries3D per disc position, and keeps axes, lighting, colours and draw order in step
 * as discs are added, hidden or cleared. Most setters store an option in a field and then do the
 * chart work through the base class's UseChart. AddDiscs, UpdateHiddenZLocations and the axis
 * setters share the tracked range fields, the orientation and the palettes. Ranges grow through
 * UpdateRangesForNewDisc, UpdatePrimaryAxes turns them into primary axis ranges, and
 * UpdateSecondaryAxes derives the labelled axes from those, so the three must run in that order.
 * Meshes are re-sorted back to front on camera changes, and GetImage rebuilds the same meshes in
 * an offscreen chart for export.
 */
namespace EvsaLix.UI.BeamDisplay
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;

    using Arction.Wpf.Charting;
    using Arction.Wpf.Charting.Axes;
    using Arction.Wpf.Charting.Series3D;
    using Arction.Wpf.Charting.Titles;
    using Arction.Wpf.Charting.Views.View3D;
    using EvsaLix.UI.Themes;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Helper class with methods for updating a <see cref="LightningChart"/> containing 3D <see cref="SurfaceMeshSeries3D"/> discs.
    /// </summary>
    public class CarouselChartVisualUpdater : EvsaLix.UI.LightningChartVisualUpdater
    {
        #region Fields

        /// <summary>
        /// Fraction of the data span added as padding on each side of the primary axes;
        /// UpdatePrimaryAxes shows a worked range.
        /// </summary>
        private const double MARGIN_PERCENT = 0.05;
        /// <summary>
        /// Added to every disc Y value in mesh points, range tracking and the selection ellipse, so
        /// all three share the same shifted coordinates; the width labels start from 0 in
        /// UpdateSecondaryAxes, so the shift does not show there.
        /// </summary>
        private const double OFFSET_FIX = 1000;
        /// <summary>
        /// Fixed palettes for manually and automatically excluded discs, built once in the
        /// constructor with offset 0 and never replaced.
        /// </summary>
        private readonly ColorPalette _exclusionPalette;
        private readonly ColorPalette _autoExclusionPalette;

        /// <summary>
        /// _palette is the current colouring palette, rebuilt by UpdatePalette when type or offset
        /// changes; _colorPaletteType keeps the type so meshes can later be recoloured with their
        /// own offsets.
        /// </summary>
        private ColorPaletteType _colorPaletteType;
        private ColorPalette _palette;
        /// <summary>
        /// Optional conversions applied to secondary axis ranges; when null the primary values are
        /// shown unchanged.
        /// </summary>
        private Func<double, double> _translateWidthAction;
        private Func<double, double> _translateZLocationAction;
        private string _widthUnits;
        /// <summary>
        /// Z locations drawn with the exclusion palettes; replaced as a whole by
        /// UpdateHiddenZLocations and matched after rounding by ContainsZLocation.
        /// </summary>
        private IEnumerable<double> _manualExcludedZLocations = new List<double>();
        private IEnumerable<double> _autoExcludedZLocations = new List<double>();
        /// <summary>
        /// X and Y start inverted, max at the lowest double and min at the highest, so the first
        /// Math.Min and Math.Max in UpdateRangesForNewDisc take the disc's own bounds.
        /// </summary>
        private double _xMax = double.MinValue;
        private double _xMin = double.MaxValue;
        private double _yMax = double.MinValue;
        private double _yMin = double.MaxValue;
        /// <summary>
        /// Both zero marks that no disc has been tracked yet; ResetAxisRanges sets this marker and
        /// UpdateRangesForNewDisc checks it.
        /// </summary>
        private double _zMax;
        private double _zMin;
        /// <summary>
        /// Decides whether disc positions run along the chart Z axis (Horizontal) or the chart Y
        /// axis (Vertical); see GetPrimaryAxes.
        /// </summary>
        private Orientation _zOrientation;
        private string _zUnits;
        private bool _zReversed;
        /// <summary>
        /// Axis visibility flags read by ConfigureChart, which each visibility setter re-runs in
        /// full.
        /// </summary>
        private bool _xAxisVisibility;
        private bool _yAxisVisibility;
        private bool _zAxisVisibility;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Builds the two exclusion palettes, each covering values from 0 to int.MaxValue, for use
        /// by FillMesh and UpdateHiddenZLocations.
        /// </summary>
        public CarouselChartVisualUpdater(LightningChart chart)
            : base(chart)
        {
            _exclusionPalette = new ColorPalette(ColorPaletteType.Solid, 0, int.MaxValue, 0);
            _autoExclusionPalette = new ColorPalette(ColorPaletteType.AutoSolid, 0, int.MaxValue, 0);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Renders the current discs into a bitmap of the given size and DPI with an offscreen
        /// chart. The first delegate builds the offscreen scene from the live chart's meshes; the
        /// second disposes only the offscreen meshes once rendering is done.
        /// </summary>
        public Task<BitmapSource> GetImage(int width, int height, double dpi)
        {
            return RenderOffscreen(width, height, dpi, async offscreenChart =>
            {
                // Perform initial setup of the offscreen LightningCharting object which does not normally
                // need to be modified by default to display a proper image.
                ConfigureChart(offscreenChart);

                var view = offscreenChart.View3D;
                var camera = view.Camera;

                // Switches the offscreen chart to manual updating while the scene is assembled
                // below.
                offscreenChart.ChartRenderOptions.UpdateType = ChartUpdateTypes.Manual;

                // Unhook the event handler, because it will trigger a huge amount of sorts which
                // is not needed when we are adding elements to the chart for the exported image.
                view.CameraViewChanged -= View3D_CameraViewChanged;

                // Prepare something which can be copied from the actual chart which is displayed.
                var discMeshes = await UseChartWithoutSuspendAsync(chart =>
                    chart
                        .View3D
                        .SurfaceMeshSeries3D
                        .Select(m => new
                        {
                            MeshInfo = m.Tag as MeshInfo,
                            Data = m.Data
                        })
                        .ToList()).ConfigureAwait(true);

                // A fixed isometric camera with set rotations, so every export has the same view
                // however the live chart is rotated.
                camera.SetPredefinedCamera(PredefinedCamera.Isometric_YRight);
                camera.RotationX = 30.0;
                camera.RotationY = 300.0;

                // Auto-fit is off so the explicit ZoomToFit near the end decides the framing.
                view.ZoomPanOptions.AutoFit = false;
                view.AutoSizeMargins = true;

                // Each copied disc gets a new mesh built with the same settings as the live ones,
                // with the live MeshInfo in its Tag, so sorting and palette code see the same disc
                // data.
                offscreenChart.View3D.SurfaceMeshSeries3D =
                    discMeshes.Select(m =>
                    {
                        var mesh = BuildMesh(offscreenChart.View3D);
                        mesh.Tag = m.MeshInfo;
                        mesh.Data = m.Data;
                        // Included in auto-fit so ZoomToFit(ZoomArea3D.Data) frames every disc.
                        mesh.IncludeInAutoFit = true;

                        return mesh;
                    }).ToList();

                // Update the axes to match the exported image.
                UpdatePrimaryAxes(offscreenChart);
                // Secondary axes come after the primary ones because their ranges are derived from
                // the primary ranges.
                UpdateSecondaryAxes(offscreenChart);

                // Update lighting, sorting, and themes before the final view resizing/fitting
                UpdateLights(offscreenChart);

                // The sort order depends on camera position and mesh world coordinates, so it is
                // repeated after the dimension changes and again after ZoomToFit.
                SortMeshes(offscreenChart);

                // The title is set for export only; ConfigureChart leaves the live chart's title
                // empty.
                offscreenChart.Title.Text = "3D Beam Display";
                offscreenChart.Title.Font.Family = new FontFamily("Segoe UI");
                offscreenChart.Title.Font.Size = 24;
                offscreenChart.Title.Color = Colors.Black;
                offscreenChart.Title.Align = ChartTitleAlignment.Center;
                offscreenChart.Title.Font.Bold = false;
                offscreenChart.Title.Shadow.Style = TextShadowStyle.None;
                offscreenChart.Title.Highlight = Highlight.Off;

                // The background settings come after SetTheme so the export keeps a transparent
                // control background and a white chart background whatever the theme set.
                SetTheme(offscreenChart, Themes.ThemeColors.Light);

                offscreenChart.Background = Brushes.Transparent;
                offscreenChart.ChartBackground.Color = Colors.White;

                // Secondary axes move to export positions; ConfigureChart places them elsewhere
                // for the live chart.
                view.XAxisSecondary3D.Location = AxisXLocation3D.Top;

                view.YAxisSecondary3D.Location = AxisYLocation3D.Left;
                view.YAxisSecondary3D.MajorGrid.Visible = true;
                view.YAxisSecondary3D.MajorGrid.Pattern = LinePattern.Solid;

                view.ZAxisSecondary3D.Location = AxisZLocation3D.FrontLeft;

                // Horizontal stacks discs along depth, so depth is the long side; vertical stacks
                // them along height. In each case the primary axis along one disc width is shown
                // as a bare line, with labels and title hidden.
                if (_zOrientation == Orientation.Horizontal)
                {
                    view.Dimensions.Width = 100;
                    view.Dimensions.Height = 100;
                    view.Dimensions.Depth = 175;
                    view.YAxisPrimary3D.Visible = true;
                    view.YAxisPrimary3D.Location = AxisYLocation3D.FrontTop;
                    view.YAxisPrimary3D.LabelsVisible = false;
                    view.YAxisPrimary3D.Title.Visible = false;
                }
                else
                {
                    view.Dimensions.Width = 100;
                    view.Dimensions.Height = 280;
                    view.Dimensions.Depth = 100;
                    view.XAxisPrimary3D.Visible = true;
                    view.XAxisPrimary3D.Location = AxisXLocation3D.Bottom;
                    view.XAxisPrimary3D.LabelsVisible = false;
                    view.XAxisPrimary3D.Title.Visible = false;
                }

                SortMeshes(offscreenChart);

                // Applies the assembled changes; the BeginUpdate after it resumes batching for the
                // zoom and the final sort.
                offscreenChart.EndUpdate(); // This should cause a full re-render on the next render tick.

                offscreenChart.BeginUpdate();

                // Fitting moves the camera, so the last sort has to follow it.
                view.ZoomToFit(ZoomArea3D.Data);

                SortMeshes(offscreenChart);
            }, offscreenChart =>
            {
                // Cleanup delegate: disposes each offscreen mesh and empties the list.
                var meshes = offscreenChart.View3D.SurfaceMeshSeries3D;

                foreach (var mesh in meshes)
                {
                    mesh.Dispose();
                }

                offscreenChart.View3D.SurfaceMeshSeries3D.Clear();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Stores the unit string and retitles the width axes inside UseChart;
        /// ConfigureForOrientation re-applies it after the axis roles change.
        /// </summary>
        public void SetBeamWidthUnits(string widthUnits)
        {
            UseChart(chart => SetBeamWidthUnitsInternal(chart, widthUnits));
        }

        private void SetBeamWidthUnitsInternal(LightningChart chart, string widthUnits)
        {
            _widthUnits = widthUnits;

            // Axis roles follow the orientation, so in vertical orientation the Y width title
            // lands on the chart's Z axis.
            var (xAxis, yAxis, _) = GetSecondaryAxes(chart);

            // A null unit gives titles such as "X ()".
            xAxis.Title.Text = "X (" + widthUnits + ")";
            yAxis.Title.Text = "Y (" + widthUnits + ")";

            UpdateSecondaryAxes(chart);
        }

        /// <summary>
        /// Keeps the current offset, or 0 before any palette exists, and recolours every
        /// non-excluded mesh.
        /// </summary>
        public void SetColorPaletteType(ColorPaletteType colorPaletteType)
        {
            UpdatePalette(colorPaletteType, _palette?.Offset ?? 0, true);
        }

        /// <summary>
        /// Read by UpdateSecondaryAxes on the next axis update; setting it does not change the
        /// chart by itself.
        /// </summary>
        public void SetTranslateWidthAction(Func<double, double> action)
        {
            _translateWidthAction = action;
        }

        /// <summary>
        /// Read by UpdateSecondaryAxes for both ends of the Z range on the next axis update.
        /// </summary>
        public void SetTranslateZLocationAction(Func<double, double> action)
        {
            _translateZLocationAction = action;
        }

        /// <summary>
        /// Stores the unit string and retitles the position axis inside UseChart;
        /// ConfigureForOrientation re-applies it later.
        /// </summary>
        public void SetZLocationUnits(string zUnits)
        {
            UseChart(chart => SetZLocationUnitsInternal(chart, zUnits));
        }

        private void SetZLocationUnitsInternal(LightningChart chart, string zUnits)
        {
            _zUnits = zUnits;

            var (_, _, zAxis) = GetSecondaryAxes(chart);

            zAxis.Title.Text = "Z (" + zUnits + ")";

            UpdateSecondaryAxes(chart);
        }

        /// <summary>
        /// Adds one mesh per disc in three steps: inside UseChart it builds empty meshes and finds
        /// live meshes at each disc's position; outside UseChart it fills the grids and calls
        /// afterAdd; then inside UseChart again it swaps the old meshes for the new ones and
        /// refreshes axes, light and order.
        /// </summary>
        public void AddDiscs(IEnumerable<CarouselDisc> discs, Action<CarouselDisc> afterAdd)
        {
            var meshes = new List<(SurfaceMeshSeries3D Mesh, MeshInfo Info, SurfacePoint[,] Values, CarouselDisc Disc)>();
            var invalidMeshes = new List<SurfaceMeshSeries3D>();
            UseChart(chart =>
            {
                foreach (var disc in discs)
                {
                    foreach (var mesh in chart.View3D.SurfaceMeshSeries3D.AsEnumerable())
                    {
                        // A position match is exact equality with the first grid point's
                        // coordinate that holds the disc position, Z when horizontal and Y when
                        // vertical, as FillMesh stores it. Only meshes already in the chart are
                        // checked, so two discs with the same position in one call are both added.
                        if ((_zOrientation == Orientation.Horizontal && mesh.GetDataZValue(0, 0) == disc.ZLocation) ||
                            (_zOrientation == Orientation.Vertical && mesh.GetDataYValue(0, 0) == disc.ZLocation))
                        {
                            invalidMeshes.Add(mesh);
                        }
                    }

                    var width = disc.VerticesWidth;
                    var height = disc.VerticesHeight;
                    var mesh3D = BuildMesh(chart.View3D);
                    // The grid is at least 1×1, so a disc with zero vertices in a direction still
                    // gets a valid mesh; MeshInfo keeps the raw counts, so FillMesh then writes no
                    // points.
                    mesh3D.SetSize((int)Math.Max(width, 1), (int)Math.Max(height, 1));
                    var meshInfo = (MeshInfo)mesh3D.Tag;
                    meshInfo.Width = width;
                    meshInfo.Height = height;
                    // The grid is kept with the mesh so FillMesh can fill it outside UseChart.
                    meshes.Add((mesh3D, meshInfo, mesh3D.Data, disc));
                }
            });

            // Ranges are widened before filling so the axis update at the end covers every new
            // disc.
            foreach (var mesh in meshes)
            {
                try
                {
                    UpdateRangesForNewDisc(mesh.Disc);
                    FillMesh(mesh.Values, mesh.Info, mesh.Disc);
                }
                finally
                {
                    // afterAdd runs for each disc reached even if filling it throws; the exception
                    // still leaves the loop, so later discs are not processed and the final chart
                    // step does not run.
                    afterAdd.Invoke(mesh.Disc);
                }
            }

            UseChart(chart =>
            {
                // Remove any prior meshes at the same Z position before adding the new mesh to prevent visual issues.
                foreach (var mesh in invalidMeshes)
                {
                    chart.View3D.SurfaceMeshSeries3D.Remove(mesh);
                }

                chart.View3D.SurfaceMeshSeries3D.AddRange(meshes.Select(m => m.Mesh));
                UpdatePrimaryAxes(chart);
                UpdateSecondaryAxes(chart);
                UpdateLights(chart);

                // Sorting runs last so the new meshes are ordered together with the existing ones.
                SortMeshes(chart);
            });
        }

        /// <summary>
        /// Stores both sequences by reference and recolours each mesh whose exclusion state
        /// changes. Manual exclusion is checked first, so a position in both lists gets the manual
        /// palette.
        /// </summary>
        public void UpdateHiddenZLocations(IEnumerable<double> hiddenZLocations, IEnumerable<double> autoHiddenZLocations)
        {
            _manualExcludedZLocations = hiddenZLocations;
            _autoExcludedZLocations = autoHiddenZLocations;

            UseChart(chart =>
            {
                // The ranges are reset and gathered again from the discs of the meshes shown.
                ResetAxisRanges();

                // Every mesh, excluded or not, adds its disc to the ranges, so hiding a disc does
                // not shrink the tracked ranges.
                foreach (var mesh in chart.View3D.SurfaceMeshSeries3D)
                {
                    var info = (MeshInfo)mesh.Tag;
                    UpdateRangesForNewDisc(info.Disc);

                    if (ContainsZLocation(_manualExcludedZLocations, info.ZLocation))
                    {
                        // A mesh already in this state is not recoloured again. The other flag is
                        // not cleared, so a mesh moved from one list to the other ends with both
                        // flags set.
                        if (!info.IsExcluded)
                        {
                            info.IsExcluded = true;
                            UpdateMeshPalette(mesh.Data, info, _exclusionPalette);
                        }
                    }
                    else if (ContainsZLocation(_autoExcludedZLocations, info.ZLocation))
                    {
                        if (!info.IsAutoExcluded)
                        {
                            info.IsAutoExcluded = true;
                            UpdateMeshPalette(mesh.Data, info, _autoExclusionPalette);
                        }
                    }
                    else if (info.IsExcluded || info.IsAutoExcluded)
                    {
                        // Leaving both lists restores normal colours. _palette is rebuilt for this
                        // mesh's offset, and passing false keeps UpdatePalette from recolouring
                        // every mesh from inside this loop.
                        info.IsExcluded = false;
                        info.IsAutoExcluded = false;
                        UpdatePalette(_colorPaletteType, info.SubtractionOffset, false);
                        UpdateMeshPalette(mesh.Data, info, _palette);
                    }

                    // Marks the data for redraw; this runs for every mesh whether or not its
                    // colours changed.
                    mesh.InvalidateData();
                }
            });
        }

        /// <summary>
        /// Rounds both values to precision decimals, 3 by default, and counts them equal when the
        /// rounded values match; for example 2.0004 and 2.0 both round to 2.0. An empty sequence
        /// gives false.
        /// </summary>
        private static bool ContainsZLocation(IEnumerable<double> excludedLocations, double zLocation, int precision = 3)
        {
            var exists = false;
            var rounded = Math.Round(zLocation, precision);

            foreach (var ezl in excludedLocations)
            {
                if (Math.Abs(Math.Round(ezl, precision) - rounded) <= double.Epsilon)
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }

        /// <summary>
        /// Null hides the selection ellipse; otherwise its points are computed before entering
        /// UseChart and the ellipse is shown with them.
        /// </summary>
        public void UpdateSelectedDisc(CarouselDiscInfo discInfo)
        {
            if (discInfo == null)
            {
                UseChart(chart =>
                {
                    UseSelectedDisc(chart, disc =>
                    {
                        disc.Visible = false;
                    });
                });

                return;
            }

            var points = BuildPoints(discInfo);
            UseChart(chart =>
            {
                UseSelectedDisc(chart, disc =>
                {
                    disc.Points = points;
                    disc.InvalidateData();
                    disc.Visible = true;
                });
            });
        }

        /// <summary>
        /// Uses the PointLineSeries3D at index 0, the ellipse that CreateSelectedDiscEllipse adds
        /// during ConfigureChart, so ConfigureChart must have run first.
        /// </summary>
        private static void UseSelectedDisc(LightningChart chart, Action<PointLineSeries3D> action)
        {
            var disc = chart.View3D.PointLineSeries3D[0];
            action.Invoke(disc);
        }

        /// <summary>
        /// Base setup first, then a 3D view with walls, legend and primary axes hidden. The primary
        /// axes carry the raw, shifted data coordinates; the visible secondary axes show ranges
        /// derived from them. Each call also adds a selection ellipse and subscribes the camera
        /// handler.
        /// </summary>
        protected override void ConfigureChart(LightningChart chart)
        {
            base.ConfigureChart(chart);

            chart.Title.Text = string.Empty;
            chart.ActiveView = ActiveView.View3D;

            var view = chart.View3D;

            view.LegendBox.Visible = false;
            view.Camera.MinimumViewDistance = 0.1;
            chart.View3D.WallOnBack.Visible = false;
            chart.View3D.WallOnBottom.Visible = false;
            chart.View3D.WallOnFront.Visible = false;
            chart.View3D.WallOnLeft.Visible = false;
            chart.View3D.WallOnRight.Visible = false;
            chart.View3D.WallOnTop.Visible = false;
            view.XAxisPrimary3D.Visible = false;
            view.YAxisPrimary3D.Visible = false;
            view.ZAxisPrimary3D.Visible = false;

            view.XAxisSecondary3D.Visible = _xAxisVisibility;
            view.YAxisSecondary3D.Visible = _yAxisVisibility;
            view.ZAxisSecondary3D.Visible = _zAxisVisibility;

            view.XAxisSecondary3D.AxisColor = Colors.Black;
            view.YAxisSecondary3D.AxisColor = Colors.Black;
            view.ZAxisSecondary3D.AxisColor = Colors.Black;
            view.XAxisSecondary3D.LabelsVisible = _xAxisVisibility;
            view.YAxisSecondary3D.LabelsVisible = _yAxisVisibility;
            view.ZAxisSecondary3D.LabelsVisible = _zAxisVisibility;
            view.XAxisSecondary3D.Location = AxisXLocation3D.Bottom;
            view.YAxisSecondary3D.Location = AxisYLocation3D.Bottom;
            view.ZAxisSecondary3D.Location = AxisZLocation3D.Left;
            view.XAxisSecondary3D.Title.AllowUserInteraction = false;
            view.YAxisSecondary3D.Title.AllowUserInteraction = false;
            view.ZAxisSecondary3D.Title.AllowUserInteraction = false;
            view.XAxisSecondary3D.AllowUserInteraction = false;
            view.YAxisSecondary3D.AllowUserInteraction = false;
            view.ZAxisSecondary3D.AllowUserInteraction = false;

            ConfigureForOrientation(chart);
            CreateSelectedDiscEllipse(view);

            // Re-sorts meshes on each camera change; GetImage removes this handler from its
            // offscreen chart.
            view.CameraViewChanged += View3D_CameraViewChanged;
        }

        /// <summary>
        /// Goes through InternalSetTheme so the six 3D axes are themed after the base theming.
        /// </summary>
        protected override void SetTheme(LightningChart chart, ThemeColors colors)
        {
            InternalSetTheme(chart, colors);
        }

        /// <summary>
        /// Disposes and removes every mesh and resets the ranges, then empties the stored exclusion
        /// lists if they are List&lt;double&gt; instances, including lists passed to
        /// UpdateHiddenZLocations, which are kept by reference; other sequence types are left as
        /// they are.
        /// </summary>
        internal void ClearDiscs()
        {
            UseChart(DoClearDiscs);
            (_autoExcludedZLocations as List<double>)?.Clear();
            (_manualExcludedZLocations as List<double>)?.Clear();
        }

        /// <summary>
        /// Changes which chart axes carry the disc position and beam widths. Meshes already filled
        /// keep the layout FillMesh gave them, since it reads the orientation only when a disc is
        /// added.
        /// </summary>
        internal void SetZOrientation(Orientation zOrientation)
        {
            _zOrientation = zOrientation;
            UseChart(ConfigureForOrientation);
        }

        /// <summary>
        /// Only used for the position axes in vertical orientation; see ConfigureForOrientation.
        /// </summary>
        internal void SetZReversed(bool zReversed)
        {
            _zReversed = zReversed;
            UseChart(ConfigureForOrientation);
        }

        /// <summary>
        /// Re-runs the whole of ConfigureChart to apply the flag.
        /// </summary>
        internal void SetXAxisVisbility(bool xAxisVisbility)
        {
            _xAxisVisibility = xAxisVisbility;
            UseChart(ConfigureChart);
        }

        internal void SetYAxisVisbility(bool yAxisVisbility)
        {
            _yAxisVisibility = yAxisVisbility;
            UseChart(ConfigureChart);
        }

        internal void SetZAxisVisbility(bool zAxisVisbility)
        {
            _zAxisVisibility = zAxisVisbility;
            UseChart(ConfigureChart);
        }

        /// <summary>
        /// Rebuilds _palette for the type and offset unless both already match. With
        /// updateAllMeshes, UpdateMeshesToPaletteType recolours each non-excluded mesh and calls
        /// back here per mesh with false, so _palette ends with the offset of the last such mesh.
        /// </summary>
        internal void UpdatePalette(ColorPaletteType colorPaletteType, int colorPaletteOffset, bool updateAllMeshes)
        {
            if (_palette != null & _palette?.Type == colorPaletteType && _palette?.Offset == colorPaletteOffset)
            {
                return;
            }

            _colorPaletteType = colorPaletteType;
            _palette = new ColorPalette(colorPaletteType, 0, int.MaxValue, colorPaletteOffset);

            if (updateAllMeshes)
            {
                UseChart(UpdateMeshesToPaletteType);
            }
        }

        #endregion Public Methods

        /// <summary>
        /// Creates an empty mesh with wireframe, contours and legend entry off, coloured from its
        /// own point colours, with a new MeshInfo in its Tag that other methods cast back.
        /// </summary>
        private static SurfaceMeshSeries3D BuildMesh(View3D view3D)
        {
            var series3D = new SurfaceMeshSeries3D(view3D, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary)
            {
                WireframeType = SurfaceWireframeType3D.None
            };
            series3D.FadeAway = 0.0;
            series3D.ContourLineType = ContourLineType3D.None;
            series3D.ContourLineWidth = 0.0;
            series3D.DrawWireframeThrough = false;
            series3D.Fill = SurfaceFillStyle.FromSurfacePoints;
            series3D.ShowInLegendBox = false;
            series3D.Tag = new MeshInfo();
            return series3D;
        }

        /// <summary>
        /// Builds a closed ellipse of 101 points round the disc centre: the step is 2π/100, so
        /// point 100 falls at 2π, on point 0. Radii are 0.667 times the beam widths, so a
        /// BeamWidthX of 3 gives an X radius of about 2.0. Y gets OFFSET_FIX like the mesh points,
        /// and all points lie at the disc's Z location.
        /// </summary>
        private static SeriesPoint3D[] BuildPoints(CarouselDiscInfo discInfo)
        {
            var points = new SeriesPoint3D[101];
            var angle = (Math.PI * 2) / 100;
            var t = 0.0;
            var zr = discInfo.BeamWidthX * 0.667;
            var zs = discInfo.BeamWidthY * 0.667;
            var z = discInfo.ZLocation;
            var cx = discInfo.CenterX;
            var cy = discInfo.CenterY + OFFSET_FIX;

            for (var n = 0; n <= 100; n++)
            {
                points[n].X = (zr * Math.Cos(t)) + cx;
                points[n].Y = (zs * Math.Sin(t)) + cy;
                points[n].Z = z;

                t += angle;
            }

            return points;
        }

        /// <summary>
        /// Maps roles to axes: horizontal keeps X, Y, Z; vertical puts the disc position on chart Y
        /// and the beam Y width on chart Z, matching the Y and Z swap in FillMesh.
        /// </summary>
        private (Axis3DBase WidthX, Axis3DBase WidthY, Axis3DBase PositionZ) GetPrimaryAxes(LightningChart chart)
        {
            if (_zOrientation == Orientation.Horizontal)
            {
                return (chart.View3D.XAxisPrimary3D, chart.View3D.YAxisPrimary3D, chart.View3D.ZAxisPrimary3D);
            }
            else
            {
                return (chart.View3D.XAxisPrimary3D, chart.View3D.ZAxisPrimary3D, chart.View3D.YAxisPrimary3D);
            }
        }

        /// <summary>
        /// Same mapping for the secondary axes, so titles and ranges follow the roles.
        /// </summary>
        private (Axis3DBase WidthX, Axis3DBase WidthY, Axis3DBase PositionZ) GetSecondaryAxes(LightningChart chart)
        {
            if (_zOrientation == Orientation.Horizontal)
            {
                return (chart.View3D.XAxisSecondary3D, chart.View3D.YAxisSecondary3D, chart.View3D.ZAxisSecondary3D);
            }
            else
            {
                return (chart.View3D.XAxisSecondary3D, chart.View3D.ZAxisSecondary3D, chart.View3D.YAxisSecondary3D);
            }
        }

        /// <summary>
        /// Sets view proportions for the orientation, long along the axis of disc positions.
        /// Horizontal clears reversal on the Y width axes; vertical applies _zReversed to the
        /// position axes. Titles are then re-applied because the axis roles may have just changed.
        /// </summary>
        private void ConfigureForOrientation(LightningChart chart)
        {
            var view = chart.View3D;

            if (_zOrientation == Orientation.Horizontal)
            {
                view.Dimensions.Width = view.Dimensions.Height = 65;
                view.Dimensions.Depth = 100;

                var (_, yAxis1, _) = GetPrimaryAxes(chart);
                var (_, yAxis2, _) = GetSecondaryAxes(chart);

                yAxis1.Reversed = false;
                yAxis2.Reversed = false;
            }
            else
            {
                view.Dimensions.Width = view.Dimensions.Depth = 65;
                view.Dimensions.Height = 150;

                var (_, _, zAxis1) = GetPrimaryAxes(chart);
                var (_, _, zAxis2) = GetSecondaryAxes(chart);

                zAxis1.Reversed = _zReversed;
                zAxis2.Reversed = _zReversed;
            }

            SetZLocationUnitsInternal(chart, _zUnits);
            SetBeamWidthUnitsInternal(chart, _widthUnits);
        }

        /// <summary>
        /// Adds the red line series that outlines the selected disc; points stay hidden so only the
        /// line is drawn.
        /// </summary>
        private static void CreateSelectedDiscEllipse(View3D view)
        {
            var series3D = new PointLineSeries3D(view, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary)
            {
                PointsVisible = false
            };
            series3D.Material.EmissiveColor = Colors.Red;
            series3D.LineVisible = true;
            series3D.LineStyle.LineOptimization = LineOptimization.Quality;
            series3D.LineStyle.AntiAliasing = LineAntialias.Normal;
            series3D.LineStyle.Color = Colors.Red;
            series3D.LineStyle.Pattern = LinePattern.Solid;
            series3D.LineStyle.Width = 0.2F;
            var disc = series3D;
            view.PointLineSeries3D.Add(disc);
        }

        /// <summary>
        /// Resets the ranges first so the next added disc sets them anew, then disposes each mesh
        /// and empties the list.
        /// </summary>
        private void DoClearDiscs(LightningChart chart)
        {
            ResetAxisRanges();

            var meshes = chart.View3D.SurfaceMeshSeries3D;

            foreach (var mesh in meshes)
            {
                mesh.Dispose();
            }

            chart.View3D.SurfaceMeshSeries3D.Clear();
        }

        /// <summary>
        /// Copies the disc's vertices into the grid row by row: vertex i = y × Width + x, so with
        /// Width 3 vertex 4 goes to x 1, y 1. Y gains OFFSET_FIX, and in vertical orientation Y and
        /// Z swap so the disc position goes on chart Y. Exclusion flags come from the current
        /// lists; when both apply, the auto palette is applied last and wins.
        /// </summary>
        private void FillMesh(SurfacePoint[,] meshValues, MeshInfo meshInfo, CarouselDisc disc)
        {
            var zLocation = disc.ZLocation;
            var vertices = disc.Vertices;

            meshInfo.Disc = disc;
            meshInfo.SubtractionOffset = disc.SubtractionOffset;
            meshInfo.ZLocation = zLocation;
            meshInfo.IsExcluded = ContainsZLocation(_manualExcludedZLocations, zLocation);
            meshInfo.IsAutoExcluded = ContainsZLocation(_autoExcludedZLocations, zLocation);

            var i = 0;
            for (var y = 0; y < meshInfo.Height; y++)
            {
                for (var x = 0; x < meshInfo.Width; x++)
                {
                    var v = vertices[i];
                    meshValues[x, y].X = v.X;

                    if (_zOrientation == Orientation.Horizontal)
                    {
                        meshValues[x, y].Y = v.Y + OFFSET_FIX;
                        meshValues[x, y].Z = zLocation;
                    }
                    else
                    {
                        meshValues[x, y].Y = zLocation;
                        meshValues[x, y].Z = v.Y + OFFSET_FIX;
                    }
                    meshValues[x, y].Value = v.Value;
                    meshValues[x, y].Color = v.Color;
                    i++;
                }
            }

            if (meshInfo.IsExcluded)
            {
                UpdateMeshPalette(meshValues, meshInfo, _exclusionPalette);
            }

            if (meshInfo.IsAutoExcluded)
            {
                UpdateMeshPalette(meshValues, meshInfo, _autoExclusionPalette);
            }
        }

        /// <summary>
        /// Base theming first; axis theming is skipped when the chart, its ViewXY or its
        /// ChartBackground is null, otherwise all six 3D axes are themed.
        /// </summary>
        private void InternalSetTheme(LightningChart chart, ThemeColors colors)
        {
            base.SetTheme(chart, colors);

            if (chart?.ViewXY == null || chart.ChartBackground == null)
            {
                return;
            }

            var view3D = chart.View3D;
            SetAxisTheme(view3D.XAxisPrimary3D, colors);
            SetAxisTheme(view3D.YAxisPrimary3D, colors);
            SetAxisTheme(view3D.ZAxisPrimary3D, colors);

            SetAxisTheme(view3D.XAxisSecondary3D, colors);
            SetAxisTheme(view3D.YAxisSecondary3D, colors);
            SetAxisTheme(view3D.ZAxisSecondary3D, colors);
        }

        /// <summary>
        /// Per-mesh state kept in the mesh Tag: the source disc, its position, the palette offset,
        /// the raw vertex counts used as loop bounds, and the two exclusion flags.
        /// </summary>
        private class MeshInfo
        {
            #region Properties

            public CarouselDisc Disc { get; set; }
            public double ZLocation { get; set; }
            public int SubtractionOffset { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            public bool IsExcluded { get; set; }
            public bool IsAutoExcluded { get; set; }

            #endregion Properties
        }

        /// <summary>
        /// X and Y go back to inverted extremes and Z to the zero marker, so the next
        /// UpdateRangesForNewDisc starts from that disc alone; until then UpdatePrimaryAxes uses
        /// its fallback ranges.
        /// </summary>
        private void ResetAxisRanges()
        {
            _xMin = double.MaxValue;
            _xMax = double.MinValue;
            _yMin = double.MaxValue;
            _yMax = double.MinValue;
            _zMin = 0;
            _zMax = 0;
        }

        /// <summary>
        /// Prepares the order which3D meshes are rendered.
        /// Sorts the meshes Z order by their distance from the camera (furthest to nearest, back to front).
        /// Required to display mutliple semi-transparent 3D surfaces. Elsewise issues with 3D surfaces disappearing happens.
        /// </summary>
        private static void SortMeshes(LightningChart chart)
        {
            var view = chart.View3D;
            var origin =
                view
                    .Camera
                    .GetLocationAs3DWorldCoord();

            // Compares squared camera distances to each mesh's middle grid point, so no square
            // root is needed. r2.CompareTo(r1) orders by falling distance: with r1 = 4 and r2 = 9
            // the result is positive, so mesh2, the farther one, comes first.
            view.SurfaceMeshSeries3D.Sort((mesh1, mesh2) =>
            {
                // Middle grid indices by integer division; a 5×5 grid gives [2, 2].
                var m1x = mesh1.SizeX / 2;
                var m1z = mesh1.SizeZ / 2;

                var m2x = mesh2.SizeX / 2;
                var m2z = mesh2.SizeZ / 2;

                var location1 =
                    view
                        .ConvertSeriesValueTo3DWorldCoord(
                        mesh1,
                        mesh1.Data[m1x, m1z].X,
                        mesh1.Data[m1x, m1z].Y,
                        mesh1.Data[m1x, m1z].Z);

                var location2 =
                    view
                        .ConvertSeriesValueTo3DWorldCoord(
                            mesh2,
                            mesh2.Data[m2x, m2z].X,
                            mesh2.Data[m2x, m2z].Y,
                            mesh2.Data[m2x, m2z].Z);

                var r1 = Math.Pow(origin.X - location1.X, 2) + Math.Pow(origin.Y - location1.Y, 2) + Math.Pow(origin.Z - location1.Z, 2);
                var r2 = Math.Pow(origin.X - location2.X, 2) + Math.Pow(origin.Y - location2.Y, 2) + Math.Pow(origin.Z - location2.Z, 2);
                var result = r2.CompareTo(r1);
                return result;
            });
        }

        /// <summary>
        /// Places light 0 at the largest X, halfway through the tracked Y range and at the smallest
        /// Z location, so it depends on ranges from UpdateRangesForNewDisc.
        /// </summary>
        private void UpdateLights(LightningChart chart)
        {
            var zMid = _yMin + ((_yMax - _yMin) / 2.0);
            var lightModel = chart.View3D.Lights[0];
            lightModel.Location.SetValues((float)_xMax, (float)zMid, (float)_zMin);
        }

        /// <summary>
        /// Recolours only meshes with neither exclusion flag, each with a palette rebuilt for its
        /// own offset.
        /// </summary>
        private void UpdateMeshesToPaletteType(LightningChart chart)
        {
            foreach (var mesh in chart.View3D.SurfaceMeshSeries3D)
            {
                var info = (MeshInfo)mesh.Tag;
                if (!info.IsExcluded && !info.IsAutoExcluded)
                {
                    UpdatePalette(_colorPaletteType, info.SubtractionOffset, false);
                    UpdateMeshPalette(mesh.Data, info, _palette);
                    mesh.InvalidateData();
                }
            }
        }

        /// <summary>
        /// Recolours every point of a mesh from its value, less the disc's subtraction offset, with
        /// the palette. Each point keeps its alpha, so the disc keeps its shape.
        /// </summary>
        private static void UpdateMeshPalette(SurfacePoint[,] meshValues, MeshInfo meshInfo, ColorPalette palette)
        {
            if (palette == null || palette.ColorsCount == 0)
            {
                return;
            }

            var colors = palette.GetColors();
            for (var y = 0; y < meshInfo.Height; y++)
            {
                for (var x = 0; x < meshInfo.Width; x++)
                {
                    // For example a value of 120 with a subtraction offset of 20 is looked up as
                    // 100.
                    var entry = colors[palette.GetColorIndex(meshValues[x, y].Value - meshInfo.SubtractionOffset)];
                    meshValues[x, y].Color = Color.FromArgb(meshValues[x, y].Color.A, entry.Red, entry.Green, entry.Blue);
                }
            }
        }

        /// <summary>
        /// Falls back to 0–10 widths and a 0–100 position range while any range is empty or
        /// inverted, as after a reset. Otherwise both width axes get the same span, half the wider
        /// interval plus 5%, round their centres, so discs keep their proportions: X 2–6 and Y
        /// 1000–1010 give widthMax 10, latRange 5.5, X -1.5–9.5 and Y 999.5–1010.5. The position
        /// axis adds 5% each side: 10–20 gives 9.5–20.5.
        /// </summary>
        private void UpdatePrimaryAxes(LightningChart chart)
        {
            var (xAxis, yAxis, zAxis) = GetPrimaryAxes(chart);

            if (_xMax <= _xMin || _yMax <= _yMin || _zMax <= _zMin)
            {
                xAxis.SetRange(0, 10);
                yAxis.SetRange(0, 10);
                zAxis.SetRange(0, 100);
                return;
            }

            var xInterval = _xMax - _xMin;
            var xMid = _xMax - (xInterval / 2.0);
            var yInterval = _yMax - _yMin;
            var yMid = _yMax - (yInterval / 2.0);
            var widthMax = Math.Max(xInterval, yInterval);
            var latRange = (widthMax / 2.0) + (widthMax * MARGIN_PERCENT);
            xAxis.SetRange(xMid - latRange, xMid + latRange);
            yAxis.SetRange(yMid - latRange, yMid + latRange);

            var zInterval = _zMax - _zMin;
            var zMinMargin = _zMin - (zInterval * MARGIN_PERCENT);
            var zMaxMargin = _zMax + (zInterval * MARGIN_PERCENT);

            zAxis.SetRange(zMinMargin, zMaxMargin);
        }

        /// <summary>
        /// Widens the tracked ranges to include a disc, with Y shifted by OFFSET_FIX like the mesh
        /// points. The first disc after a reset starts Z one unit either side of its position, so a
        /// single disc at 5 gives 4–6, not an empty range that UpdatePrimaryAxes would replace with
        /// its fallback.
        /// </summary>
        private void UpdateRangesForNewDisc(CarouselDisc disc)
        {
            _xMin = Math.Min(_xMin, disc.MinX);
            _xMax = Math.Max(_xMax, disc.MaxX);

            _yMin = Math.Min(_yMin, disc.MinY + OFFSET_FIX);
            _yMax = Math.Max(_yMax, disc.MaxY + OFFSET_FIX);

            if (_zMin == 0 && _zMax == 0)
            {
                _zMin = disc.ZLocation - 1;
                _zMax = disc.ZLocation + 1;
            }

            _zMin = Math.Min(_zMin, disc.ZLocation);
            _zMax = Math.Max(_zMax, disc.ZLocation);
        }

        /// <summary>
        /// The width axes run from 0 to the primary X span, optionally translated, and both use
        /// that span, matching the equal ranges from UpdatePrimaryAxes; primary X -1.5–9.5 gives
        /// 0–11. The position axis shows the primary position range, with each end translated on
        /// its own.
        /// </summary>
        private void UpdateSecondaryAxes(LightningChart chart)
        {
            var (primaryWidthX, _, primaryZ) = GetPrimaryAxes(chart);
            var (secondaryWidthX, secondaryWidthY, secondaryZ) = GetSecondaryAxes(chart);

            var primaryWidthMax = primaryWidthX.Maximum - primaryWidthX.Minimum;
            if (_translateWidthAction != null)
            {
                primaryWidthMax = _translateWidthAction.Invoke(primaryWidthMax);
            }

            secondaryWidthX.SetRange(0, primaryWidthMax);
            secondaryWidthY.SetRange(0, primaryWidthMax);

            var primaryZMin = primaryZ.Minimum;
            var primaryZMax = primaryZ.Maximum;
            if (_translateZLocationAction != null)
            {
                primaryZMin = _translateZLocationAction.Invoke(primaryZMin);
                primaryZMax = _translateZLocationAction.Invoke(primaryZMax);
            }

            secondaryZ.SetRange(primaryZMin, primaryZMax);
        }

        /// <summary>
        /// Handles the event of view change, required for the re-sorting of 3D meshes
        /// </summary>
        /// <param name="newCameraViewPoint">The new <see cref="Camera3D" />.</param>
        /// <param name="view">The <see cref="View3D" />.</param>
        /// <param name="chart">The <see cref="LightningChart" />.</param>
        private void View3D_CameraViewChanged(Camera3D newCameraViewPoint, View3D view, LightningChart chart)
        {
            SortMeshes(chart);
        }
    }
}
