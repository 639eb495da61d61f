using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The result engine's settings container.
    /// </summary>
    public interface IProgrammableSettingsContainer : ICalculationSettingsContainer
    {
    }
}
