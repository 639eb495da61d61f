using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The side of the data-source trunk that takes the camera's frames.
    /// </summary>
    public interface IConsumer
    {
        /// <summary>
        /// The trunk of the camera the frames come from, null when none is selected.
        /// </summary>
        ICoreLogicTrunk RawDataSourceTrunk { get; }

        /// <summary>
        /// Reports a failure of a camera setting to the data source's listeners.
        /// </summary>
        void CoreErrorHandler(Exception error);
    }
}
