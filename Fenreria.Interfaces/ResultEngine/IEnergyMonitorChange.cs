/*
 * Told when an energy monitor's type changes or, through StateChange, its multiplier changes.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IEnergyMonitorChange : IServerChange
    {
        void PowerEnergyChange(object sender);

        void StateChange(object sender);
    }
}
