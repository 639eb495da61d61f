/*
 * Defines the methods a listener implements to hear of caustic simulator setting changes; each
 * receives the simulator as sender, so one listener can tell several simulators apart.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.CausticSimulator
{
    /// <summary>
    /// Told when a setting of an ICausticSimulator (the sender) changes.
    /// </summary>
    public interface ICausticSimulatorChange : IServerChange
    {
        void IntensityChanged(object sender);

        void BeamPowerChanged(object sender);

        void XLocChanged(object sender);

        void YLocChanged(object sender);

        void ZLocChanged(object sender);

        void WaisLocationChanged(object sender);

        void WaistSizeChanged(object sender);

        void DivergenceChanged(object sender);

        void AstigmatismChanged(object sender);
    }
}
