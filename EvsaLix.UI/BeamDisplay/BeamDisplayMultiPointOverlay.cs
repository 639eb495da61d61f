using System.Collections.Generic;
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Separate points each drawn as a dot, in frame pixels. Assign a new list to move them.
    /// </summary>
    public class BeamDisplayMultiPointOverlay : BeamDisplayOverlay
    {
        private IReadOnlyList<Point> _points;

        public BeamDisplayMultiPointOverlay(BeamDisplayOverlayIdentifier identifier, IReadOnlyList<Point> points)
            : base(identifier)
        {
            _points = points;
        }

        /// <summary>
        /// Null or empty draws nothing.
        /// </summary>
        public IReadOnlyList<Point> Points
        {
            get => _points;
            set => SetProperty(ref _points, value);
        }
    }
}
