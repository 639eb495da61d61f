/*
 * Walks the frame values along a scan line whose pixels are given as flat row-major indices, and
 * maps the first and last index to x, y points.
 */
using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
    /// <summary>
    /// A scan line over a list of pixels (indices into the frame data), read in order.
    /// </summary>
    public class ScanLine : IScanLine
    {
        private readonly int[] _data;
        private readonly IList<int> _pixels;
        private readonly int _frameWidth;
        /// <summary>
        /// The read cursor into _pixels starts at 0 and only GetValueAndAdvance moves it; nothing
        /// resets it, so at most Count reads are possible.
        /// </summary>
        private int _position;

        public ScanLine(int[] data, IList<int> pixels, int frameWidth)
        {
            _data = data;
            _pixels = pixels;
            _frameWidth = frameWidth;
        }

        public int Count => _pixels.Count;

        /// <summary>
        /// Start and End need at least one pixel in the list.
        /// </summary>
        public Point Start => ToPoint(_pixels[0]);

        public Point End => ToPoint(_pixels[_pixels.Count - 1]);

        public int GetValueAndAdvance()
        {
            return _data[_pixels[_position++]];
        }

        private Point ToPoint(int index)
        {
            // With a frame width of 640, index 1925 gives x = 1925 % 640 = 5 and y = 1925 / 640 =
            // 3.
            return new Point(index % _frameWidth, index / _frameWidth);
        }
    }
}
