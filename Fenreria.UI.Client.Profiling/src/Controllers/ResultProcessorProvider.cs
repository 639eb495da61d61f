/*
 * Resolves result processors from the result engine by partition. A partition name goes through
 * the partitions controller, and the partition's Id is appended to the processor interface key to
 * get the processor.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class ResultProcessorProvider : IResultProcessorProvider
    {
        private readonly IPartitionsController _partitionController;
        private readonly ISupportGetInterfaceX _resultEngine;

        public ResultProcessorProvider(ITrunkFactory trunkFactory, IPartitionsController partitionController)
        {
            _resultEngine = trunkFactory.GetSupportInterface(CoreLogicType.ResultEngine);
            _partitionController = partitionController;
        }

        /// <summary>
        /// A null or empty name returns null, and so does an unknown name, because the partition
        /// lookup then yields null.
        /// </summary>
        public IResultProcessor GetResultProcessor(string partitionName = "Full Frame")
        {
            if (string.IsNullOrEmpty(partitionName))
            {
                return null;
            }
            var partition = _partitionController.GetPartitionByName(partitionName);
            return GetProcessorForPartition(partition);
        }

        private IResultProcessor GetProcessorForPartition(IPartitionProxy partition)
        {
            if (partition == null)
            {
                return null;
            }
            return _resultEngine.GetInterface<IResultProcessor>(ResultEngineInterfaces.ResultProcessorInterface + "." + partition.Id);
        }

        public void ResetProcessors()
        {
            foreach (var partition in _partitionController.Partitions)
            {
                // Tries the processor by name first, then by Id. Processors that are not
                // ICalculationInvalidatable are skipped.
                var processor = GetResultProcessor(partition.Name) as ICalculationInvalidatable ??
                   GetProcessorForPartition(_partitionController.GetPartitionById(partition.Id)) as ICalculationInvalidatable;
                processor?.Reset();
            }
        }

        public IMonitorProcesses GetProcessorMonitor()
        {
            return _resultEngine.GetInterface<IMonitorProcesses>(ResultEngineInterfaces.ProcessorMonitor.ToString());
        }
    }
}
