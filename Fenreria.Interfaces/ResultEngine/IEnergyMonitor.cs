using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// What the frame totals measure and the factor from counts to watts or joules. A change of
    /// type calls PowerEnergyChange, a change of factor StateChange (<see cref="IEnergyMonitorChange"/>).
    /// </summary>
    public interface IEnergyMonitor : ISupportServerChange
    {
        EnergyMonitorType EMType { get; }

        double Multiplier { get; }
    }
}
