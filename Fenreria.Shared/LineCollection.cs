using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
    /// <summary>
    /// The pixels of a frame that a calculation reads, clipped to the frame: either one run of
    /// pixels per row (an area), or two perpendicular scan lines (the Angular and FiftyFive
    /// formats). All coordinates are full-frame pixels; line ends are inclusive.
    /// </summary>
    public class LineCollection : ILineCollection, IAcceptData
    {
        private readonly int _frameWidth;
        private readonly int _frameHeight;

        /// <summary>
        /// Row runs by row, ascending; null for a scan-line collection.
        /// </summary>
        private SortedDictionary<int, Tuple<int, int>> _rows;

        /// <summary>
        /// Pixel indices along the beam's X axis ([0]) and Y axis ([1]); null for an area.
        /// </summary>
        private List<int>[] _scans;

        private IList<ILineDef> _rowLines;
        private IList<ILineDef> _columnLines;

        public LineCollection(IFrame frame, LimitingFormat format)
            : this(frame.Width, frame.Height, frame.Data)
        {
            if (format.Type == LimitingType.Angular || format.Type == LimitingType.FiftyFive)
            {
                _scans = Scan(format.Center, format.Angle);
                return;
            }

            _rows = new SortedDictionary<int, Tuple<int, int>>();
            for (var y = 0; y < _frameHeight; y++)
            {
                double from, to;
                if (!(format.Shape == LimitingShape.Ellipse ? EllipseRow(format, y, out from, out to) : RectangleRow(format, y, out from, out to)))
                    continue;

                AddRow(y, (int)Math.Ceiling(format.Center.X + from - 1e-9), (int)Math.Floor(format.Center.X + to + 1e-9));
            }
        }

        /// <summary>
        /// The rectangle from left/top to right/bottom, inclusive.
        /// </summary>
        public LineCollection(IFrame frame, int left, int top, int right, int bottom)
            : this(frame.Width, frame.Height, frame.Data)
        {
            _rows = new SortedDictionary<int, Tuple<int, int>>();
            for (var y = Math.Max(top, 0); y <= Math.Min(bottom, _frameHeight - 1); y++)
                AddRow(y, left, right);
        }

        private LineCollection(int frameWidth, int frameHeight, int[] data)
        {
            _frameWidth = frameWidth;
            _frameHeight = frameHeight;
            Data = data;
        }

        public int[] Data { get; set; }

        public int FrameWidth => _frameWidth;

        public Orientation Direction { get; set; }

        public IList<ILineDef> Lines
        {
            get
            {
                switch (Direction)
                {
                    case Orientation.X_HORIZONTAL:
                        return _columnLines ?? (_columnLines = Columns());
                    case Orientation.Vertical:
                    case Orientation.Horizontal:
                        var pixels = _scans?[Direction == Orientation.Vertical ? 0 : 1];
                        return pixels == null || pixels.Count == 0
                            ? new List<ILineDef>()
                            : new List<ILineDef> { new ScanLine(Data, pixels, _frameWidth) };
                    default:
                        return _rowLines ?? (_rowLines = _rows == null
                            ? new List<ILineDef>()
                            : _rows.Select(r => (ILineDef)new LineDef(new Point(r.Value.Item1, r.Key), new Point(r.Value.Item2, r.Key))).ToList());
                }
            }
        }

        public int LineCount => Lines.Count;

        /// <summary>
        /// The pixels both collections hold; scan lines keep their pixels that lie in the other's
        /// area.
        /// </summary>
        public static LineCollection operator +(LineCollection a, LineCollection b)
        {
            if (a._rows == null && b._rows != null)
                return b + a;

            var result = new LineCollection(a._frameWidth, a._frameHeight, a.Data);
            if (b._rows == null)
            {
                result._scans = b._scans.Select(s => s.Where(a.Contains).ToList()).ToArray();
                return result;
            }

            result._rows = new SortedDictionary<int, Tuple<int, int>>();
            foreach (var row in a._rows)
            {
                if (b._rows.TryGetValue(row.Key, out var other))
                    result.AddRow(row.Key, Math.Max(row.Value.Item1, other.Item1), Math.Min(row.Value.Item2, other.Item2));
            }

            return result;
        }

        private bool Contains(int index)
        {
            return _rows.TryGetValue(index / _frameWidth, out var run) && index % _frameWidth >= run.Item1 && index % _frameWidth <= run.Item2;
        }

        private void AddRow(int y, int from, int to)
        {
            from = Math.Max(from, 0);
            to = Math.Min(to, _frameWidth - 1);
            if (from <= to)
                _rows[y] = Tuple.Create(from, to);
        }

        private IList<ILineDef> Columns()
        {
            var columns = new List<ILineDef>();
            if (_rows == null || _rows.Count == 0)
                return columns;

            for (var x = _rows.Values.Min(r => r.Item1); x <= _rows.Values.Max(r => r.Item2); x++)
            {
                var rows = _rows.Where(r => r.Value.Item1 <= x && x <= r.Value.Item2).Select(r => r.Key).ToList();
                if (rows.Count > 0)
                    columns.Add(new LineDef(new Point(x, rows.Min()), new Point(x, rows.Max())));
            }

            return columns;
        }

        /// <summary>
        /// The X range (relative to the centre) of row y inside the rectangle turned by the angle:
        /// u = dx cos a - dy sin a within half the width, v = dx sin a + dy cos a within half the
        /// height.
        /// </summary>
        private static bool RectangleRow(LimitingFormat format, int y, out double from, out double to)
        {
            var dy = y - format.Center.Y;
            double cos = Math.Cos(format.Angle), sin = Math.Sin(format.Angle);
            from = double.NegativeInfinity;
            to = double.PositiveInfinity;
            return Slab(cos, -sin * dy, format.Width / 2, ref from, ref to)
                && Slab(sin, cos * dy, format.Height / 2, ref from, ref to)
                && from <= to;
        }

        /// <summary>
        /// Narrows [from, to] to the dx with |a dx + b| &lt;= half.
        /// </summary>
        private static bool Slab(double a, double b, double half, ref double from, ref double to)
        {
            if (Math.Abs(a) < 1e-12)
                return Math.Abs(b) <= half + 1e-9;

            double x1 = (-half - b) / a, x2 = (half - b) / a;
            from = Math.Max(from, Math.Min(x1, x2));
            to = Math.Min(to, Math.Max(x1, x2));
            return true;
        }

        private static bool EllipseRow(LimitingFormat format, int y, out double from, out double to)
        {
            double rx = format.Width / 2, ry = format.Height / 2, dy = y - format.Center.Y;
            from = to = 0;
            if (ry <= 0 || Math.Abs(dy) > ry)
                return false;

            to = rx * Math.Sqrt(1 - dy * dy / (ry * ry));
            from = -to;
            return true;
        }

        /// <summary>
        /// One pixel per column along the beam's X axis (direction cos a, -sin a on screen) and
        /// one per row along its Y axis, both through the centre; callers keep |a| within 45°.
        /// </summary>
        private List<int>[] Scan(Point center, double angle)
        {
            var tan = Math.Tan(angle);
            var alongX = new List<int>();
            for (var x = 0; x < _frameWidth; x++)
            {
                var y = (int)Math.Round(center.Y - (x - center.X) * tan);
                if (y >= 0 && y < _frameHeight)
                    alongX.Add(y * _frameWidth + x);
            }

            var alongY = new List<int>();
            for (var y = 0; y < _frameHeight; y++)
            {
                var x = (int)Math.Round(center.X + (y - center.Y) * tan);
                if (x >= 0 && x < _frameWidth)
                    alongY.Add(y * _frameWidth + x);
            }

            return new[] { alongX, alongY };
        }
    }
}
