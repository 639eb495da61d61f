using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A pixel calculation scaled to power or energy: MultiplierPE is the energy monitor's factor
    /// from counts, taken when Calculate runs (derived classes call it first).
    /// </summary>
    public abstract class Calculation2DPE : Calculation2D
    {
        private readonly EnergyMonitorChangeRouter _energyMonitorChangeRouter = new EnergyMonitorChangeRouter();
        private IEnergyMonitor _energyMonitor;

        protected Calculation2DPE()
        {
            _energyMonitorChangeRouter.StateChange += sender => _upToDate = false;
        }

        public double MultiplierPE { get; private set; } = 1;

        public override void InitializeDependentResults()
        {
            if (_energyMonitor != null)
                return;

            _energyMonitor = _engine.GetInterfaceX(ResultEngineInterfaces.EnergyMonitor.ToString()) as IEnergyMonitor;
            _energyMonitor?.AddCallback(_energyMonitorChangeRouter);
        }

        public override void Calculate()
        {
            MultiplierPE = _energyMonitor?.Multiplier ?? 1;
        }

        public override void Dispose()
        {
            _energyMonitor?.RemoveCallback(_energyMonitorChangeRouter);
            base.Dispose();
        }
    }
}
