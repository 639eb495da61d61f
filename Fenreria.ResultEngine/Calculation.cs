using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A plug-in calculation: it adds its results in its constructor, binds to the results of other
    /// calculations of its partition by name (GetDependentResult), receives every frame with the
    /// lines to read, and fills in its results in Calculate.
    /// </summary>
    public abstract class Calculation : ICalculation, IDisposable
    {
        protected IDictionary<string, IResult> _results = new Dictionary<string, IResult>();

        /// <summary>
        /// The results this calculation depends on, by name.
        /// </summary>
        protected IDictionary<string, IResult> _dependentResults = new Dictionary<string, IResult>();

        private readonly Dictionary<string, int> _dependentCounts = new Dictionary<string, int>();
        private readonly HashSet<string> _missingResults = new HashSet<string>();

        /// <summary>
        /// The engine of the calculation's partition; it answers results and services by key.
        /// </summary>
        protected ISupportInterfaceX _engine;

        protected ILineCollection _lines;

        /// <summary>
        /// False when the results must be computed again, even without a new frame.
        /// </summary>
        protected bool _upToDate;

        protected Calculation()
        {
            Name = GetType().Name;
        }

        public string Name { get; set; }

        /// <summary>
        /// The group of the results added after it is set.
        /// </summary>
        public string DefaultGroup { get; set; }

        public IDictionary<string, IResult> Results => _results;

        protected string PartitionName { get; private set; }

        public bool IsCurrent => _upToDate;

        /// <summary>
        /// The calculations whose results this one reads.
        /// </summary>
        internal IEnumerable<Calculation> Producers
        {
            get
            {
                lock (_dependentResults)
                    return _dependentResults.Values.OfType<Result>().Select(r => r.Calculation).Where(c => c != this).ToList();
            }
        }

        protected IResult AddResult(string name, ResultType resultType)
        {
            var result = new Result(name, resultType, this) { Group = DefaultGroup };
            _results[name] = result;
            return result;
        }

        /// <summary>
        /// The live result of another calculation of the partition, recorded as a dependency (once
        /// per call); null, and recorded as missing, when the partition has no such result.
        /// </summary>
        protected IResult GetDependentResult(string resultName)
        {
            var result = _engine?.GetInterfaceX(ResultEngineInterfaces.Results + "." + resultName) as IResult;
            lock (_dependentResults)
            {
                if (result == null)
                {
                    _missingResults.Add(resultName);
                    return null;
                }

                _missingResults.Remove(resultName);
                _dependentResults[resultName] = result;
                _dependentCounts[resultName] = _dependentCounts.TryGetValue(resultName, out var count) ? count + 1 : 1;
                return result;
            }
        }

        /// <summary>
        /// Drops one dependency on the result; the last one removes it.
        /// </summary>
        protected void ReleaseDependentResult(IResult result)
        {
            if (result == null)
                return;

            lock (_dependentResults)
            {
                if (!_dependentCounts.TryGetValue(result.Name, out var count))
                    return;

                if (count > 1)
                {
                    _dependentCounts[result.Name] = count - 1;
                    return;
                }

                _dependentCounts.Remove(result.Name);
                _dependentResults.Remove(result.Name);
            }
        }

        /// <summary>
        /// Whether Calculate may run: no dependency is missing or dead.
        /// </summary>
        protected virtual bool ValidDependentResults()
        {
            lock (_dependentResults)
                return _missingResults.Count == 0 && _dependentResults.Values.All(r => !r.IsDead);
        }

        /// <summary>
        /// Attaches the calculation to its partition's engine; runs before InitializeDependentResults.
        /// </summary>
        public virtual void SetPartitionName(ISupportInterfaceX engine, string partitionName)
        {
            _engine = engine;
            PartitionName = partitionName;
        }

        /// <summary>
        /// Binds the dependencies and services, once every calculation of the partition exists.
        /// </summary>
        public virtual void InitializeDependentResults()
        {
        }

        public virtual void ReceiveData(IFrame frame, ILineCollection lines)
        {
            _lines = lines;
            _upToDate = false;
        }

        public abstract void Calculate();

        public void SafeCalculate()
        {
            _upToDate = true;
            try
            {
                if (ValidDependentResults())
                {
                    Calculate();
                    return;
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("{0} failed: {1}", Name, e.Message);
            }

            ClearResultValues();
        }

        public virtual void ClearResultValues()
        {
            foreach (var result in _results.Values)
            {
                result.Value = null;
                result.OValue = null;
            }
        }

        /// <summary>
        /// The programmable settings of the calculation, if it has any.
        /// </summary>
        public virtual IPersistentStateDictionary GetState()
        {
            return (this as IProgrammableCalculation)?.GetProgrammableSettings() ?? new PersistentStateDictionary();
        }

        public virtual void SetState(IPersistentStateDictionary state)
        {
            (this as IProgrammableCalculation)?.SetProgrammableSettings(state);
        }

        /// <summary>
        /// Marks the results dead; overrides unregister their callbacks first.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var result in _results.Values.OfType<Result>())
                result.IsDead = true;
        }

        internal void Invalidate()
        {
            _upToDate = false;
        }
    }
}
