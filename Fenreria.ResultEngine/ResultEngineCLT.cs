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
    /// (settings manager, settings container, energy monitor, crosshair, legacy orientation,
    /// partitions, statistics, processing monitor) and, for each partition, a set of calculations
    /// from the result factory with their own engine, apertures, cursor and result processor,
    /// built on the first request for a result or processor (a partition created later at once).
    /// Keys may use any spelling of a <see cref="ResultEngineInterfaces"/> member; results are
    /// "Results.name" (default partition), per-partition services "Key.partition", and values
    /// "ResultCurrentValue.result.partition" and "StatisticValue.result.statistic.partition"
    /// (ResultTranslatorInterfaces). It is the core compute of the data-source trunk it is made
    /// with: each frame goes to every partition's processor, then to the statistics.
    /// </summary>
    public class ResultEngineCLT : CoreLogicTrunk, IPersistent, IFrameComputer
    {
        private readonly IResultFactory _resultFactory;
        private readonly Dictionary<string, PartitionEngine> _partitionEngines = new Dictionary<string, PartitionEngine>();
        private readonly ProgrammableSettingsManager _settingsManager;
        private readonly ProcessorMonitor _monitor = new ProcessorMonitor();
        private readonly MasterStatistic _statistic = new MasterStatistic();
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
            AddInterfaceX(ResultEngineInterfaces.LEGACY_ORIENTATION.ToString(), new LegacyOrientation());
            AddInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString(), PartitionManager);
            AddInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS_CONTAINER.ToString(), new CalculationSettingsContainer());
            AddInterfaceX(ResultEngineInterfaces.IResultFactoryTrunk.ToString(), resultFactory);
            AddInterfaceX(ResultEngineInterfaces.ProcessorMonitor.ToString(), _monitor);
            AddInterfaceX(ResultEngineInterfaces.IMasterStatistic.ToString(), _statistic);
            AddInterfaceX(ResultEngineInterfaces.OpticalScale.ToString(), new OpticalScale());
            PartitionManager.Added += Added;
            PartitionManager.Removed += Removed;
            (dsTrunk?.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers)?.AddFrameComputer(this);
            (dsTrunk?.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISupportServerChange)?.AddCallback(_statistic);
        }

        public PartitionManager PartitionManager { get; }

        public override object GetInterfaceX(string interfaceX)
        {
            if (InterfaceKeys.TryParse(interfaceX, out ResultTranslatorInterfaces value, out var segments) && segments != null)
                return GetValue(value, segments.Split('.'));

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

        /// <summary>
        /// A result of a partition ("result.partition") or one of its statistics
        /// ("result.statistic.partition"), the last segment ".Displayed" taken as the value.
        /// </summary>
        private IResult GetValue(ResultTranslatorInterfaces value, string[] segments)
        {
            int count = segments.Length;
            if (count > 1 && segments[count - 1] == ResultTranslatorProperties.Displayed.ToString())
                count--;

            if (value == ResultTranslatorInterfaces.ResultCurrentValue && count == 2)
                return Result(segments[1], segments[0]);
            if (value == ResultTranslatorInterfaces.StatisticValue && count == 3)
                return _statistic.GetStatistic(segments[2], Result(segments[2], segments[0]), segments[1]);
            return null;
        }

        /// <summary>
        /// The results of the partition (by id) in the order its calculations made them; empty for
        /// a partition that is not there.
        /// </summary>
        public IList<IResult> GetResults(string partitionId)
        {
            lock (_partitionEngines)
            {
                GetPartitionEngine(null);
                return _partitionEngines.TryGetValue(partitionId, out var engine) ? engine.Results.Values.ToList() : new List<IResult>();
            }
        }

        private IResult Result(string partitionId, string name)
        {
            lock (_partitionEngines)
            {
                GetPartitionEngine(null);
                return _partitionEngines.TryGetValue(partitionId, out var engine) && engine.Results.TryGetValue(name, out var result) ? result : null;
            }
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

        /// <summary>
        /// The frame computed last, or being computed; null before the first.
        /// </summary>
        public IFrame Frame => _frame;

        public void ReceiveFrame(IFrame frame)
        {
            _frame = frame;
        }

        /// <summary>
        /// Each partition, in the frame's format, computes the frame; then the statistics take the
        /// results. The monitor tells listeners of the start and the finish.
        /// </summary>
        public void ComputeFrame()
        {
            GetPartitionEngine(null);
            List<PartitionEngine> engines;
            lock (_partitionEngines)
                engines = _partitionEngines.Values.ToList();

            _monitor.Started();
            var time = DateTime.UtcNow;
            foreach (var engine in engines)
            {
                engine.Partition.SetFrameFormat(_frame.Width, _frame.Height);
                engine.Processor.ReceiveFrame(_frame);
            }

            foreach (var engine in engines)
                _statistic.Sample(engine.Partition.Id, engine.Results.Values, time);
            _statistic.FrameDone();
            _monitor.Finished();
        }

        private void Added(IPartition partition)
        {
            lock (_partitionEngines)
            {
                if (_built)
                    Build(partition);
            }

            RecalculateAll();
        }

        private void Removed(IPartition partition)
        {
            lock (_partitionEngines)
            {
                if (!_partitionEngines.TryGetValue(partition.Id, out var engine))
                    return;

                _partitionEngines.Remove(partition.Id);
                foreach (var calculation in engine.Calculations)
                    calculation.Dispose();
            }
        }

        /// <summary>
        /// The positional stability's nodes are requests (reset, file data), not settings.
        /// </summary>
        private static readonly string[] RequestNodes =
        {
            ProgrammableCalculationNames.PositionalStability.ToString(), ProgrammableCalculationNames.WriteToFile.ToString(),
            ProgrammableCalculationNames.ReadFromFile.ToString(),
        };

        /// <summary>
        /// A copy of the settings of every node but the requests, so the state keeps the values it
        /// was taken with.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            foreach (var node in _settingsManager.Nodes.Except(RequestNodes))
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
            // Besides the libraries' calculations, the engine's own: the positional stability.
            foreach (var calculation in _resultFactory.CreateCalculations().Append(new PositionalStabilityCalculation()))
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
                {
                    (partitionEngine.Processor as ISupportServerChange)?.AddCallback(calculation);
                    partitionEngine.Calculations.Add(calculation);
                }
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
