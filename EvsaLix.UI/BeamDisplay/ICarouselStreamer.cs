using System;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Feeds discs to the carousel it is attached to and tells it how to label its axes.
    /// </summary>
    public interface ICarouselStreamer
    {
        /// <summary>
        /// Null detaches.
        /// </summary>
        void AttachToCarousel(ICarousel carousel);

        /// <summary>
        /// From disc Z locations to the units shown on the Z axis.
        /// </summary>
        Func<double, double> TranslateZDistanceFunc { get; }

        /// <summary>
        /// From disc widths to the units shown on the width axes.
        /// </summary>
        Func<double, double> TranslateWidthFunc { get; }
    }
}
