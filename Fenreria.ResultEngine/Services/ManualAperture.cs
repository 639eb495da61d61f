using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// A rectangular aperture the user places within the partition; off at start.
    /// </summary>
    public class ManualAperture : Aperture, IManualAperture
    {
    }
}
