using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each calibration change as an event; the calibration is the sender.
    /// </summary>
    public class UltracalRouter : SingletonRefObject, IUltracalChange
    {
        public event Void_Object InProcessChange;

        public event Void_Object FiveFramesAverage;

        public event Void_Object UltracalFailure;

        public void InProcessChanged(object sender) => InProcessChange?.Invoke(sender);

        public void FiveFramesAveraged(object sender) => FiveFramesAverage?.Invoke(sender);

        public void UltracalFailed(object sender) => UltracalFailure?.Invoke(sender);
    }
}
