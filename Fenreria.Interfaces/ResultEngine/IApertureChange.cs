using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The change callback of an aperture (<see cref="IAutoAperture"/>, <see cref="IManualAperture"/>);
    /// the aperture is the sender.
    /// </summary>
    public interface IApertureChange : IServerChange
    {
        void DimensionsChange(object sender);

        void ShapeChange(object sender);
    }
}
