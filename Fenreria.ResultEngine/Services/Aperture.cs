using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// A rectangular, unrotated aperture in fractions of the frame (as the frame analyzer reads
    /// it), and in pixels of the frame last computed (as the display draws it). A change of a
    /// fraction, or of the frame's size, is notified as a change of dimensions.
    /// </summary>
    public abstract class Aperture : MarshalByRefObject
    {
        private readonly ServerChangeCollection<IApertureChange> _callbacks;
        private double _widthPercent = 1;
        private double _heightPercent = 1;
        private double _centerXPercent = 0.5;
        private double _centerYPercent = 0.5;
        private int _frameWidth;
        private int _frameHeight;

        protected Aperture()
        {
            _callbacks = new ServerChangeCollection<IApertureChange>(GetType().Name);
        }

        public bool IsEnabled { get; set; }

        public double WidthPercent
        {
            get => _widthPercent;
            set => Change(ref _widthPercent, value);
        }

        public double HeightPercent
        {
            get => _heightPercent;
            set => Change(ref _heightPercent, value);
        }

        public double CenterXPercent
        {
            get => _centerXPercent;
            set => Change(ref _centerXPercent, value);
        }

        public double CenterYPercent
        {
            get => _centerYPercent;
            set => Change(ref _centerYPercent, value);
        }

        public double Width => _widthPercent * _frameWidth;

        public double Height => _heightPercent * _frameHeight;

        public double CenterX => _centerXPercent * _frameWidth;

        public double CenterY => _centerYPercent * _frameHeight;

        public double Rotation => 0;

        public ApertureShape Shape => ApertureShape.Rectangle;

        /// <summary>
        /// The size of the frame being computed; a new size changes the dimensions in pixels.
        /// </summary>
        public void SetFrameSize(int width, int height)
        {
            if (width == _frameWidth && height == _frameHeight)
                return;

            _frameWidth = width;
            _frameHeight = height;
            _callbacks.CallAll(c => c.DimensionsChange(this));
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IApertureChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IApertureChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IApertureChange)?.ShapeChange(this);
            (callback as IApertureChange)?.DimensionsChange(this);
        }

        private void Change(ref double field, double value)
        {
            if (field.Equals(value))
                return;

            field = value;
            _callbacks.CallAll(c => c.DimensionsChange(this));
        }
    }
}
