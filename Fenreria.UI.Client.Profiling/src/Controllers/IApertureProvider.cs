/*
 * Hands out auto and manual apertures, each optionally for a named partition.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    public interface IApertureProvider
    {
        IAutoAperture GetAutoAperture(string partitionName = null);

        IManualAperture GetManualAperture(string partitionName = null);
    }
}
