/*
 * Provides a process monitor and a result processor per partition name, which defaults to "Full
 * Frame", and can reset the processors.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Controllers
{
    public interface IResultProcessorProvider
    {
        IMonitorProcesses GetProcessorMonitor();

        IResultProcessor GetResultProcessor(string partitionName = "Full Frame");

        void ResetProcessors();
    }

}
