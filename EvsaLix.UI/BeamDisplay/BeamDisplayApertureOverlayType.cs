namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// The outline of an aperture overlay.
    /// </summary>
    public enum BeamDisplayApertureOverlayType
    {
        Ellipse,
        Rectangle,
        AutoDetect,
    }
}
