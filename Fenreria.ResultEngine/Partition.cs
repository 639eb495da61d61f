/*
 * Holds one rectangular region as four fractions of the frame, each clamped into 0..1 when
 * constructed and on every set. Every setter and SetFrameFormat goes through Change, which assigns
 * first and then calls FormatChanged on each registered callback, so listeners read the new
 * values. LimitingFormat turns the fractions into pixels using the last frame size given.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A region of the frame: size and offsets in fractions of the frame (each within 0 and 1),
    /// in the frame format the engine last computed. Each change is told to its callbacks.
    /// </summary>
    public class Partition : MarshalByRefObject, IPartition
    {
        private readonly ServerChangeCollection<IPartitionChange> _callbacks = new ServerChangeCollection<IPartitionChange>(nameof(Partition));
        private double _width, _height, _offsetX, _offsetY;

        /// <summary>
        /// The constructor clamps but tells no callback, and MaxWidth and MaxHeight stay 0 until
        /// SetFrameFormat, so until then LimitingFormat has zero size.
        /// </summary>
        public Partition(string id, string name, double width, double height, double offsetX, double offsetY)
        {
            Id = id;
            Name = name;
            (_width, _height, _offsetX, _offsetY) = (Fraction(width), Fraction(height), Fraction(offsetX), Fraction(offsetY));
        }

        public string Id { get; }

        public string Name { get; internal set; }

        public double Width
        {
            get => _width;
            set => Change(() => _width = Fraction(value));
        }

        public double Height
        {
            get => _height;
            set => Change(() => _height = Fraction(value));
        }

        public double OffsetX
        {
            get => _offsetX;
            set => Change(() => _offsetX = Fraction(value));
        }

        public double OffsetY
        {
            get => _offsetY;
            set => Change(() => _offsetY = Fraction(value));
        }

        public int MaxWidth { get; private set; }

        public int MaxHeight { get; private set; }

        public void SetFrameFormat(int width, int height)
        {
            // An unchanged size returns early, so callbacks hear of a frame format only when it
            // differs.
            if (width == MaxWidth && height == MaxHeight)
                return;

            Change(() => (MaxWidth, MaxHeight) = (width, height));
        }

        /// <summary>
        /// Fractions times the frame size give pixels: with Width 0.5, OffsetX 0.25 and MaxWidth
        /// 800, the clip is 400 pixels wide and centred at (0.25 + 0.25) * 800 = 400.
        /// </summary>
        public ILimitingFormat LimitingFormat => new LimitingFormat(Width * MaxWidth, Height * MaxHeight,
            new Point((OffsetX + Width / 2) * MaxWidth, (OffsetY + Height / 2) * MaxHeight), LimitingType.Clip, LimitingShape.Rectangle, 0);

        private void Change(Action change)
        {
            change();
            _callbacks.CallAll(cb => cb.FormatChanged(this));
        }

        private static double Fraction(double value) => Math.Min(Math.Max(value, 0), 1);

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IPartitionChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IPartitionChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IPartitionChange)?.FormatChanged(this);
        }
    }
}
