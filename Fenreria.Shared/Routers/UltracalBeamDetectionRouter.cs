using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each change of the calibration's beam detection as an event; the calibration is the sender.
    /// </summary>
    public class UltracalBeamDetectionRouter : SingletonRefObject, IUltracalBeamDetectionChange
    {
        public event Void_Object BeamDetectionChange;

        public void BeamDetectionChanged(object sender) => BeamDetectionChange?.Invoke(sender);
    }
}
