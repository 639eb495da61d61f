using System.Collections.Generic;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine.Services;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The engine the calculations of one partition see: it answers the partition's results, its
    /// on-axis indicator, apertures, cursor and processor, and passes every other key to the trunk.
    /// </summary>
    internal class PartitionEngine : ISupportInterfaceX
    {
        private readonly ResultEngineCLT _trunk;

        public PartitionEngine(ResultEngineCLT trunk, IPartition partition)
        {
            _trunk = trunk;
            Partition = partition;
            AxisIndicator = new AxisIndicator(trunk.RecalculateAll);
            Cursor = new Cursor(trunk.RecalculateAll);
        }

        public IPartition Partition { get; }

        public Dictionary<string, IResult> Results { get; } = new Dictionary<string, IResult>();

        public AxisIndicator AxisIndicator { get; }

        public AutoAperture AutoAperture { get; } = new AutoAperture();

        public ManualAperture ManualAperture { get; } = new ManualAperture();

        public Cursor Cursor { get; }

        public IResultProcessor Processor { get; set; }

        /// <summary>
        /// The calculations bound to the processor; disposed when the partition is removed.
        /// </summary>
        public List<Calculation> Calculations { get; } = new List<Calculation>();

        public object GetInterfaceX(string interfaceX)
        {
            return ResultEngineKeys.TrySplit(interfaceX, out var id, out var rest) && IsOwn(id)
                ? GetOwn(id, rest)
                : _trunk.GetInterfaceX(interfaceX);
        }

        public void AddInterfaceX(string interfaceX, object o)
        {
            _trunk.AddInterfaceX(interfaceX, o);
        }

        public static bool IsOwn(ResultEngineInterfaces id)
        {
            return id == ResultEngineInterfaces.Results || id == ResultEngineInterfaces.IndicateOnAxis
                || id == ResultEngineInterfaces.AUTO_APERTURE || id == ResultEngineInterfaces.ResultProcessorInterface
                || id == ResultEngineInterfaces.ManualAperture || id == ResultEngineInterfaces.Cursor;
        }

        /// <summary>
        /// A result by name, or the service whatever partition the key names.
        /// </summary>
        public object GetOwn(ResultEngineInterfaces id, string rest)
        {
            switch (id)
            {
                case ResultEngineInterfaces.Results:
                    return rest != null && Results.TryGetValue(rest, out var result) ? result : null;
                case ResultEngineInterfaces.IndicateOnAxis:
                    return AxisIndicator;
                case ResultEngineInterfaces.AUTO_APERTURE:
                    return AutoAperture;
                case ResultEngineInterfaces.ManualAperture:
                    return ManualAperture;
                case ResultEngineInterfaces.Cursor:
                    return Cursor;
                default:
                    return Processor;
            }
        }
    }
}
