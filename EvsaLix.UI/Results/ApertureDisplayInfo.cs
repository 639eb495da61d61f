using EvsaLix.Results.Apertures;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// How an aperture is shown in the aperture selection.
    /// </summary>
    public class ApertureDisplayInfo
    {
        public ApertureDisplayInfo(ApertureName name)
        {
            Name = name;
        }

        public ApertureName Name { get; }
    }
}
