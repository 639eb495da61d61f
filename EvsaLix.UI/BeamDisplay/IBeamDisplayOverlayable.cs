/*
 * Gives one place to manage a beam display's overlays, keyed by BeamDisplayOverlayIdentifier. An
 * overlay is added as a whole, then removed, shown, hidden, recoloured or given a new stroke
 * thickness by its identifier alone. Geometry changes go through the typed Update methods, which
 * take an action that receives the overlay as its concrete type, such as BeamDisplayLineOverlay,
 * so the caller can set its points or size.
 */
using System;
using System.Windows.Media;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Keeps the overlays of a beam display, each known by its identifier.
    /// </summary>
    public interface IBeamDisplayOverlayable
    {
        void AddOverlay(BeamDisplayOverlay overlay);

        void RemoveOverlayByName(BeamDisplayOverlayIdentifier identifier);

        void ShowOverlay(BeamDisplayOverlayIdentifier identifier);

        void HideOverlay(BeamDisplayOverlayIdentifier identifier);

        void SetOverlayColor(BeamDisplayOverlayIdentifier identifier, Color color);

        void SetOverlayStrokeThickness(BeamDisplayOverlayIdentifier identifier, double thickness);

        void UpdateApertureOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayApertureOverlay> updateAction);

        void UpdateLineOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayLineOverlay> updateAction);

        void UpdateMultiPointOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayMultiPointOverlay> updateAction);

        void UpdatePathOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayPathOverlay> updateAction);

        void UpdatePolylineOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayPolylineOverlay> updateAction);
    }
}
