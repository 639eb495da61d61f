using System.Collections.Generic;
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Points joined in order by straight lines, in frame pixels. Assign a new list to move them.
    /// </summary>
    public class BeamDisplayPolylineOverlay : BeamDisplayOverlay
    {
        private IReadOnlyList<Point> _points;

        public BeamDisplayPolylineOverlay(BeamDisplayOverlayIdentifier identifier, IReadOnlyList<Point> points)
            : base(identifier)
        {
            _points = points ?? new Point[0];
        }

        public IReadOnlyList<Point> Points
        {
            get => _points;
            set => SetProperty(ref _points, value ?? new Point[0]);
        }
    }
}
