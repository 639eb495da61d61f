/*
 * Tracks the zoom factor and pan offset for a frame of fixed pixel size shown in a resizable
 * viewport, and derives which part of the frame is visible. Zoom is screen units per frame pixel.
 * PanLocation is the viewport position of the frame's top-left corner, kept between MinPan and
 * MaxPan. SetViewPortSize must come first, because the zoom limits and pan bounds depend on the
 * viewport. Every zoom change recomputes the pan bounds and then re-clamps the pan, and every pan
 * assignment recomputes DisplayBounds.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core.Native;
 
 namespace EvsaLix.UI.BeamDisplay
 {
     public class PanZoomMonitor
     {
         private readonly int _frameHeight;
         private readonly int _frameWidth;
         /// <summary>
         /// Upper zoom limit: one frame pixel never covers more than this many screen units.
         /// </summary>
         private readonly int _maxPixelSize;
         private double _viewPortHeight;
         private double _viewPortWidth;
         private Point _panLocation;
 
 
         public PanZoomMonitor(int frameWidth, int frameHeight, int maxPixelSize)
         {
             _frameWidth = frameWidth;
             _frameHeight = frameHeight;
             _maxPixelSize = maxPixelSize;
         }
 
         /// <summary>
         /// Starts at 0 while MinZoom is also 0, so IsAtMinZoom is true and the first
         /// SetViewPortSize snaps to the fit zoom.
         /// </summary>
         public double Zoom { get; private set; }
 
         public double MinZoom { get; private set; }
 
         public double MaxZoom { get; private set; }
 
         public Point MinPan { get; private set; }
 
         public Point MaxPan { get; private set; }
 
         public Point PanLocation
         {
             get => _panLocation;
             // This setter is the only place that refreshes DisplayBounds, so zoom changes
             // reassign PanLocation even when its value stays the same.
             private set
             {
                 _panLocation = value;
                 UpdateDisplayBounds();
             }
         }
 
         public Rect DisplayBounds { get; private set; }
 
         public bool IsAtMinZoom => Math.Abs(Zoom - MinZoom) < double.Epsilon;
 
         public void CenterOnFixedArea(Rect fixedArea)
         {
             // Zoom at which the area fills the viewport. A 100 x 50 area in a 400 x 400 viewport
             // gives min(4, 8) = 4, and SetZoom still clamps that to MinZoom..MaxZoom.
             double minZoom = FindMinZoom(fixedArea.Size);
 
             SetZoom(minZoom);
 
             CenterToLocation(fixedArea.Center());
         }
 
         public void CenterToLocation(Point location)
         {
             // location is in frame pixels. With MaxPan.X 0, Zoom 2, viewport width 400 and
             // location.X 150, x = -(150 - 100) * 2 = -100. Frame pixel 150 then lands at -100 +
             // 300 = 200, the viewport centre.
             var x = MaxPan.X - ((location.X - _viewPortWidth / 2 / Zoom) * Zoom);
             var y = MaxPan.Y - ((location.Y - _viewPortHeight / 2 / Zoom) * Zoom);
 
             PanToLocation(new Point(x, y));
         }
 
         public void PanToLocation(Point location)
         {
             var loc = ValidatePanLocation(location);
 
             // An unchanged location is ignored, which also skips recomputing DisplayBounds.
             if (Math.Abs(loc.X - PanLocation.X) < double.Epsilon
                 && Math.Abs(loc.Y - PanLocation.Y) < double.Epsilon) return;
 
             PanLocation = loc;
         }
 
         public void PanByDelta(DragDelta delta)
         {
             // Drag deltas are in screen units and are added to the pan without scaling by Zoom.
             var newLocation = new Point(PanLocation.X + delta.DeltaX, PanLocation.Y + delta.DeltaY);
             
             PanToLocation(newLocation);
         }

         private double FindMinZoom(Size desiredSize)
         {
             double minZoom;
             var deltaWidth = desiredSize.Width - _viewPortWidth;
             var deltaHeight = desiredSize.Height - _viewPortHeight;
             if (deltaWidth > 0 && deltaHeight > 0 || deltaWidth < 0 && deltaHeight < 0)
             {
                 // (desired - delta) / desired reduces to viewport / desired. A 200 x 100 frame in
                 // 400 x 400 gives ratios 2 and 4, so the result is 2. An 800 x 100 frame fails
                 // this test because only its width exceeds, and takes the next branch, giving
                 // 0.5.
                 var widthZoom = (desiredSize.Width - deltaWidth) / desiredSize.Width;
                 var heightZoom = (desiredSize.Height - deltaHeight) / desiredSize.Height;
                 minZoom = Math.Min(widthZoom, heightZoom);
             }
             else if (deltaWidth > 0)
             {
                 minZoom = (desiredSize.Width - deltaWidth) / desiredSize.Width;
             }
             else if (deltaHeight > 0)
             {
                 minZoom = (desiredSize.Height - deltaHeight) / desiredSize.Height;
             }
             else
             {
                 // Reached when no side exceeds the viewport and at least one side matches it
                 // exactly, for example 400 x 300 in 400 x 400.
                 minZoom = 1;
             }
             return minZoom;
         }

         public void SetViewPortSize(double width, double height)
         {
             _viewPortWidth = width;
             _viewPortHeight = height;

             var minZoom = FindMinZoom(new Size(_frameWidth, _frameHeight));
 
             var maxZoom = _maxPixelSize;
 
             // Read before MinZoom changes, so a view that showed the whole frame keeps fitting it
             // after a resize, while any other zoom is only clamped.
             var currentlyAtMinZoom = IsAtMinZoom;

             MinZoom = minZoom;
             MaxZoom = maxZoom;
 
             var zoomToSet = Zoom;
 
             if (currentlyAtMinZoom)
             {
                 zoomToSet = MinZoom;
             }
             else if (Zoom > maxZoom)
             {
                 zoomToSet = maxZoom;
             }
             else if (Zoom < minZoom)
             {
                 zoomToSet = minZoom;
             }
 
             if (Math.Abs(zoomToSet - Zoom) > double.Epsilon)
             {
                 Zoom = zoomToSet;
             }
 
             UpdatePanBoundaries();
 
             // Reassigning refreshes DisplayBounds for the new viewport even when the pan value is
             // unchanged.
             PanLocation = ValidatePanLocation(PanLocation);
         }
 
         public void ZoomByDelta(ZoomDelta delta)
         {
             var scale = 1.3;
 
             // Only the sign matters. A negative ScaleDelta zooms out by 1/1.3, and zero or
             // positive zooms in by 1.3.
             if (delta.ScaleDelta < 0)
             {
                 scale = Math.Pow(1.3, -1);
             }
 
             var newZoom = CoerceZoom(Zoom * scale);
 
             if (Math.Abs(Zoom - newZoom) < double.Epsilon)
             {
                 return;
             }
 
             // Frame pixel under the cursor; the new pan keeps it under the cursor. With Zoom 1,
             // pan 0 and cursor 100, that is pixel 100, and at zoom 1.3 the pan becomes 100 - 130
             // = -30, so -30 + 130 = 100. The clamp below may shift it near the edges.
             var panX = (delta.Location.X - PanLocation.X) / Zoom;
             var panY = (delta.Location.Y - PanLocation.Y) / Zoom;
 
             var newLocation = new Point(delta.Location.X - panX * newZoom, delta.Location.Y - panY * newZoom);
 
             Zoom = newZoom;
 
             // Bounds must be updated before clamping, because they depend on the new zoom.
             UpdatePanBoundaries();
 
             PanLocation = ValidatePanLocation(newLocation);
         }
 
         private double CoerceZoom(double zoom)
         {
             // The upper limit is tested first, and the checks assume MinZoom ≤ MaxZoom.
             if (zoom > MaxZoom)
             {
                 zoom = MaxZoom;
             }
             else if (zoom < MinZoom)
             {
                 zoom = MinZoom;
             }
             return zoom;
         }
 
         public void SetZoom(double zoom)
         {
             var newZoom = CoerceZoom(zoom);
 
             // Returning early leaves the pan bounds and DisplayBounds untouched when the zoom
             // does not change.
             if (Math.Abs(Zoom - newZoom) < double.Epsilon)
             {
                 return;
             }
 
             Zoom = newZoom;
 
             UpdatePanBoundaries();
 
             PanLocation = ValidatePanLocation(PanLocation);
         }
 
         private void UpdatePanBoundaries()
         {
             var actualWidth = Zoom * _frameWidth;
             var actualHeight = Zoom * _frameHeight;
 
             // A frame narrower than the viewport gets MinPan = MaxPan = half the spare space,
             // which centres it and prevents panning. A wider frame may pan from viewport - frame
             // (right edges aligned) to 0 (left edges aligned). With viewport width 400, a frame
             // 600 wide gives -200..0 and a frame 300 wide gives 50..50.
             var minX = actualWidth < _viewPortWidth
                 ? (_viewPortWidth - actualWidth ) / 2
                 : _viewPortWidth - actualWidth;
 
             var minY = actualHeight < _viewPortHeight
                 ? (_viewPortHeight - actualHeight ) / 2
                 : _viewPortHeight - actualHeight;
 
             var maxX = actualWidth < _viewPortWidth ? (_viewPortWidth - actualWidth) / 2 : 0;
             var maxY = actualHeight < _viewPortHeight ? (_viewPortHeight - actualHeight) / 2 : 0;
 
             MinPan = new Point(minX, minY);
             MaxPan = new Point(maxX, maxY);
         }
 
         private void UpdateDisplayBounds()
         {
             double startX;
             double endX;
 
             // MaxPan.X above 0 means the whole width fits and is centred, so every column is
             // visible.
             if (MaxPan.X > 0)
             {
                 endX = _frameWidth;
                 startX = 0;
             }
             else
             {
                 // Frame column at the viewport's left edge. Zoom 2 and pan -100 give 50, and 400
                 // / 2 = 200 columns later the end is 250.
                 startX = (MaxPan.X - PanLocation.X) / Zoom;
                 endX = startX + _viewPortWidth / Zoom;
             }
 
             double startY;
             double endY;
 
             if (MaxPan.Y > 0)
             {
                 endY = _frameHeight;
                 startY = 0;
             }
             else
             {
                 startY = (MaxPan.Y - PanLocation.Y) / Zoom;
                 endY = startY + _viewPortHeight / Zoom;
             }
 
             // Clamped to the frame, so the rectangle never extends beyond its pixels.
             if (startX < 0)
             {
                 startX = 0;
             }
 
             if (endX > _frameWidth)
             {
                 endX = _frameWidth;
             }
 
             if (startY < 0)
             {
                 startY = 0;
             }
 
             if (endY > _frameHeight)
             {
                 endY = _frameHeight;
             }
 
             var topLeft = new Point(startX, startY);
             var bottomRight = new Point(endX, endY);
 
             DisplayBounds = new Rect(topLeft, bottomRight);
         }
 
         private Point ValidatePanLocation(Point newLocation)
         {
             var x = newLocation.X;
             var y = newLocation.Y;
 
             // Each axis is clamped on its own, with MinPan tested first.
             if (x < MinPan.X)
             {
                 x = MinPan.X;
             }
             else if (x > MaxPan.X)
             {
                 x = MaxPan.X;
             }
 
             if (y < MinPan.Y)
             {
                 y = MinPan.Y;
             }
             else if (y > MaxPan.Y)
             {
                 y = MaxPan.Y;
             }
 
             return new Point(x, y);
         }
     }
 }
