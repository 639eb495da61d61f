/*
 * Describes a named overlay line on a profile chart: its orientation, location, color, thickness,
 * dash pattern and visibility, each raising PropertyChanged only when its value actually changes.
 * Equality and hashing use only the name, ignoring case, so a line works as a dictionary key
 * however its other settings change. Location can only be changed through Move.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using JetBrains.Annotations;

namespace EvsaLix.UI.ProfileDisplay
{
    public class ProfileSeriesFixedLine : INotifyPropertyChanged, IEquatable<ProfileSeriesFixedLine>
    {
        private Color _color;
        private bool _isVisible;
        private double _location;
        private int _thickness;
        private double[] _dashArray;

        /// <summary>
        /// New lines default to thickness 2 and a 4-on, 4-off dash, and start hidden because
        /// IsVisible defaults to false.
        /// </summary>
        public ProfileSeriesFixedLine(string name, ProfileSeriesFixedLineOrientation orientation)
        {
            Name = name;
            Orientation = orientation;
            Thickness = 2;
            DashArray = new[] { 4d, 4d };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public ProfileSeriesFixedLineOrientation Orientation { get; }

        /// <summary>
        /// The setter is private, so Move is the only way to change it from outside. Equals treats
        /// NaN as equal to NaN, so setting NaN twice in a row raises no notification.
        /// </summary>
        public double Location
        {
            get => _location;
            private set
            {
                if (value.Equals(_location))
                {
                    return;
                }

                _location = value;
                OnPropertyChanged();
            }
        }

        public int Thickness
        {
            get => _thickness;
            set
            {
                if (value.Equals(_thickness))
                {
                    return;
                }

                _thickness = value;
                OnPropertyChanged();
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (value.Equals(_color))
                {
                    return;
                }

                _color = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Equals compares array references, so assigning a new array with the same numbers still
        /// raises PropertyChanged, while changing elements of the current array raises nothing.
        /// </summary>
        public double[] DashArray
        {
            get => _dashArray;
            set
            {
                if (Equals(value, _dashArray))
                {
                    return;
                }

                _dashArray = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only Name counts, ignoring case: "Peak" and "peak" are equal even with different
        /// locations or colors.
        /// </summary>
        public bool Equals(ProfileSeriesFixedLine other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so an instance of a derived class is not equal to
            // one of this class from this side.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ProfileSeriesFixedLine) obj);
        }

        /// <summary>
        /// Uses a case-insensitive hash, matching Equals; a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Name?.GetCaseInsensitiveHashCode() ?? 0;
        }

        public void Move(double location)
        {
            Location = location;
        }

        /// <summary>
        /// The static object.Equals handles null on either side before calling the overridden
        /// Equals.
        /// </summary>
        public static bool operator ==(ProfileSeriesFixedLine left, ProfileSeriesFixedLine right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ProfileSeriesFixedLine left, ProfileSeriesFixedLine right)
        {
            return !Equals(left, right);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
