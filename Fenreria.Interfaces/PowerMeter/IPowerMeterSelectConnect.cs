using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// Connects one of the enumerated meters and starts it measuring.
    /// </summary>
    public interface IPowerMeterSelectConnect : ISupportServerChange
    {
        void SelectPowerMeter(IPMInfo pmInfo);

        void Disconnect();

        IPowerMeter SelectedPowerMeter { get; }

        IPMInfo SelectedPowerMeterInfo { get; }

        /// <summary>
        /// The driver's trunk, which hands out the meter's other interfaces.
        /// </summary>
        ICoreLogicTrunk PowerMeterCoreLogicTrunk { get; }
    }

    /// <summary>
    /// The trunk of one power meter driver.
    /// </summary>
    public interface IPowerMeterCoreLogicTrunk : ICoreLogicTrunk
    {
    }
}
