using EvsaLix.Configuration;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A calculation with settings of its own.
    /// </summary>
    public interface IProgrammableCalculation
    {
        void SetProgrammableSettings(IPersistentStateDictionary nodes);

        IPersistentStateDictionary GetProgrammableSettings();
    }
}
