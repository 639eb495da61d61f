using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// A shape drawn over the beam image. Each property raises PropertyChanged when its value
    /// changes; while notifications are suspended the changed names are collected and raised once
    /// each on resume.
    /// </summary>
    public abstract class BeamDisplayOverlay : INotifyPropertyChanged
    {
        private readonly object _notificationLock = new object();
        private readonly List<string> _pendingNotifications = new List<string>();
        private bool _isSuspended;
        private bool _isVisible = true;
        private double? _rotation;
        private Color _strokeColor = Colors.White;
        private double _strokeThickness = 1;
        private object _toolTip;

        protected BeamDisplayOverlay(BeamDisplayOverlayIdentifier identifier)
        {
            Identifier = identifier;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BeamDisplayOverlayIdentifier Identifier { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public Color StrokeColor
        {
            get => _strokeColor;
            set => SetProperty(ref _strokeColor, value);
        }

        /// <summary>
        /// In screen units; the display divides it by its zoom.
        /// </summary>
        public double StrokeThickness
        {
            get => _strokeThickness;
            set => SetProperty(ref _strokeThickness, value);
        }

        public object ToolTip
        {
            get => _toolTip;
            set => SetProperty(ref _toolTip, value);
        }

        /// <summary>
        /// Degrees about the shape's centre; null means unrotated.
        /// </summary>
        public double? Rotation
        {
            get => _rotation;
            set => SetProperty(ref _rotation, value);
        }

        /// <summary>
        /// Holds back PropertyChanged until ResumeChangeNotifications.
        /// </summary>
        public void SuspendChangeNotifications()
        {
            lock (_notificationLock)
            {
                _isSuspended = true;
            }
        }

        /// <summary>
        /// Raises each property changed since the suspension once, in the order first changed.
        /// Does nothing when not suspended.
        /// </summary>
        public void ResumeChangeNotifications()
        {
            string[] pending;
            lock (_notificationLock)
            {
                if (!_isSuspended)
                {
                    return;
                }

                _isSuspended = false;
                pending = _pendingNotifications.ToArray();
                _pendingNotifications.Clear();
            }

            foreach (var propertyName in pending)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            lock (_notificationLock)
            {
                if (_isSuspended)
                {
                    if (!_pendingNotifications.Contains(propertyName))
                    {
                        _pendingNotifications.Add(propertyName);
                    }

                    return;
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
