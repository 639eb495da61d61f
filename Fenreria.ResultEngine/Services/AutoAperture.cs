using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// A rectangular aperture within the partition that follows the beam while enabled; off at start.
    /// </summary>
    public class AutoAperture : Aperture, IAutoAperture
    {
    }
}
