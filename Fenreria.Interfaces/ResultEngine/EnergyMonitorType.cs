/*
 * Whether frame totals are read as power or as energy.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum EnergyMonitorType
    {
        Power,
        Energy,
    }
}
