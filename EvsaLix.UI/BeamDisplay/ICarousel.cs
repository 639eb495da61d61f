using System;
using System.Collections.Generic;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// A 3D view of beam cross-sections (discs) along Z.
    /// </summary>
    public interface ICarousel
    {
        /// <summary>
        /// Adds the discs, replacing any at the same Z location; afterAdd runs for each disc once
        /// it has been placed.
        /// </summary>
        void AddDiscs(IEnumerable<CarouselDisc> discs, Action<CarouselDisc> afterAdd);

        void ClearDiscs();

        /// <summary>
        /// Draws the discs at these Z locations as excluded, by hand or automatically.
        /// </summary>
        void UpdateExcludedZLocations(IEnumerable<double> hiddenZLocations, IEnumerable<double> autoHiddenZLocations);

        /// <summary>
        /// Outlines one disc; null removes the outline.
        /// </summary>
        void SelectDisc(CarouselDiscInfo discInfo);
    }
}
