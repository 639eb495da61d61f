using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine.Services;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The result engine's trunk. It holds the services the calculations ask for by name
    /// (settings manager, settings container, energy monitor, crosshair, cursor, legacy orientation, partitions) and,
    /// for each partition, a set of calculations from the result factory with their own engine and
    /// result processor, built on the first request for a result or processor. Keys may use any
    /// spelling of a <see cref="ResultEngineInterfaces"/> member; results are "Results.name"
    /// (default partition) and per-partition services "Key.partition". It is the core compute of
    /// the data-source trunk it is made with: each frame goes to every partition's processor.
    /// </summary>
    public class ResultEngineCLT : CoreLogicTrunk, IPersistent, IFrameComputer
    {
        private readonly IResultFactory _resultFactory;
        private readonly Dictionary<string, PartitionEngine> _partitionEngines = new Dictionary<string, PartitionEngine>();
        private readonly ProgrammableSettingsManager _settingsManager;
        private bool _built;
        private IFrame _frame;

        public ResultEngineCLT(ICoreLogicTrunk dsTrunk, IResultFactory resultFactory)
        {
            _resultFactory = resultFactory;
            PartitionManager = new PartitionManager();

            // The basis is there before any calculation binds to it.
            _settingsManager = new ProgrammableSettingsManager(RecalculateAll);
            _settingsManager.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(),
                new PersistentStateDictionary { [BeamWidthBasisSettings.BeamWidth.ToString()] = BeamWidthBasisType.D4Sigma });

            AddInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString(), _settingsManager);
            AddInterfaceX(ResultEngineInterfaces.EnergyMonitor.ToString(), new EnergyMonitor(RecalculateAll));
            AddInterfaceX(ResultEngineInterfaces.Crosshair.ToString(), new Crosshair(RecalculateAll));
            AddInterfaceX(ResultEngineInterfaces.Cursor.ToString(), new Cursor(RecalculateAll));
            AddInterfaceX(ResultEngineInterfaces.LEGACY_ORIENTATION.ToString(), new LegacyOrientation());
            AddInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString(), PartitionManager);
            AddInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER.ToString(), new CalculationSettingsContainer());
            AddInterfaceX(ResultEngineInterfaces.IResultFactoryTrunk.ToString(), resultFactory);
            (dsTrunk?.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers)?.AddFrameComputer(this);
        }

        public PartitionManager PartitionManager { get; }

        public override object GetInterfaceX(string interfaceX)
        {
            if (!ResultEngineKeys.TrySplit(interfaceX, out var id, out var rest))
                return base.GetInterfaceX(interfaceX);

            if (PartitionEngine.IsOwn(id))
            {
                var partitionEngine = GetPartitionEngine(id == ResultEngineInterfaces.Results ? null : rest);
                return partitionEngine?.GetOwn(id, rest);
            }

            if (id == ResultEngineInterfaces.Partition)
                return PartitionManager.GetPartition(rest);

            return base.GetInterfaceX(ResultEngineKeys.Canonical(interfaceX));
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            base.AddInterfaceX(ResultEngineKeys.Canonical(interfaceX), o);
        }

        /// <summary>
        /// Has every partition's processor compute again what a change left not current.
        /// </summary>
        public void RecalculateAll()
        {
            List<PartitionEngine> engines;
            lock (_partitionEngines)
                engines = _partitionEngines.Values.ToList();

            foreach (var engine in engines)
                (engine.Processor as ResultProcessor)?.Recalculate();
        }

        /// <summary>
        /// After the frame computers that judge a frame first (Immediate, Custom).
        /// </summary>
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.High;

        public void ReceiveFrame(IFrame frame)
        {
            _frame = frame;
        }

        public void ComputeFrame()
        {
            GetPartitionEngine(null);
            List<PartitionEngine> engines;
            lock (_partitionEngines)
                engines = _partitionEngines.Values.ToList();

            foreach (var engine in engines)
                engine.Processor.ReceiveFrame(_frame);
        }

        /// <summary>
        /// A copy of the settings of every node, so the state keeps the values it was taken with.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            foreach (var node in _settingsManager.Nodes)
            {
                var settings = new PersistentStateDictionary();
                foreach (var setting in _settingsManager.GetSettings(node))
                    settings[setting.Key] = setting.Value;
                state[node] = settings;
            }

            return state;
        }

        public void SetState(IPersistentStateDictionary state)
        {
            foreach (var node in state.Where(n => n.Value is IPersistentStateDictionary))
                _settingsManager.AddSettings(node.Key, (IPersistentStateDictionary)node.Value);
        }

        protected virtual IResultProcessor CreateResultProcessor(string partitionId, IPartition partition)
        {
            return new ResultProcessor(this, new CalculationLocker(), partition);
        }

        /// <summary>
        /// The engine of the partition by id or name; the whole frame's when none is named or found.
        /// </summary>
        private PartitionEngine GetPartitionEngine(string partition)
        {
            lock (_partitionEngines)
            {
                if (!_built)
                {
                    _built = true;
                    foreach (var p in PartitionManager.Partitions)
                        Build(p);
                }

                var partitionEngine = _partitionEngines.Values.FirstOrDefault(e => e.Partition.Id == partition || e.Partition.Name == partition);
                return partitionEngine ?? (_partitionEngines.TryGetValue(PartitionManager.FullFrame, out var fullFrame) ? fullFrame : null);
            }
        }

        /// <summary>
        /// Creates the partition's calculations, registers their results (a calculation whose
        /// result names are taken is left out), attaches them, binds them once all exist, and hands
        /// those that bound to the partition's processor. One that fails to bind is left out and
        /// its results are dead.
        /// </summary>
        private void Build(IPartition partition)
        {
            var partitionEngine = new PartitionEngine(this, partition);
            _partitionEngines[partition.Id] = partitionEngine;
            partitionEngine.Processor = CreateResultProcessor(partition.Id, partition);

            var calculations = new List<Calculation>();
            foreach (var calculation in _resultFactory.CreateCalculations())
            {
                if (calculation.Results.Keys.Any(partitionEngine.Results.ContainsKey))
                {
                    Trace.TraceWarning("{0} is left out: its results are already there", calculation.Name);
                    continue;
                }

                foreach (var result in calculation.Results)
                    partitionEngine.Results[result.Key] = result.Value;

                calculations.Add(calculation);
            }

            foreach (var calculation in calculations.ToList())
            {
                if (!Try(calculation, () => calculation.SetPartitionName(partitionEngine, partition.Name)))
                    calculations.Remove(calculation);
            }

            foreach (var calculation in calculations)
            {
                if (Try(calculation, calculation.InitializeDependentResults))
                    (partitionEngine.Processor as ISupportServerChange)?.AddCallback(calculation);
            }
        }

        private static bool Try(Calculation calculation, Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceWarning("{0} is left out: {1}", calculation.Name, e.Message);
                foreach (var result in calculation.Results.Values.OfType<Result>())
                    result.IsDead = true;

                return false;
            }
        }
    }
}
