/*
 * Keeps one settings dictionary per named node, guarded by a lock on the node table, and raises
 * notifications outside that lock. A node with an entry in the change table gets its own change
 * raised as well as the general distribute notice; any other node gets only the distribute notice.
 * Nodes are created by AddSettings, and nothing here removes them.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The settings nodes of the programmable calculations. Adding settings to a node notifies that
    /// node's change to every callback at once, then that the settings are distributed, then tells
    /// the engine to recompute.
    /// </summary>
    public class ProgrammableSettingsManager : MarshalByRefObject, IManageProgrammableSettings
    {
        /// <summary>
        /// Which change each node raises.
        /// </summary>
        private static readonly Dictionary<string, Action<IProgrammableCalculationChange, object>> Changes =
            new Dictionary<string, Action<IProgrammableCalculationChange, object>>
            {
                [ProgrammableCalculationNames.AveragePulsePowerCalculationName.ToString()] = (c, s) => c.PulseRateSettingsChange(s),
                [ProgrammableCalculationNames.PeakPulsePower.ToString()] = (c, s) => c.PulseWidthSettingsChange(s),
                [ProgrammableCalculationNames.EfficiencyCalculationName.ToString()] = (c, s) => c.EfficiencySettingsChange(s),
                [ProgrammableCalculationNames.KNIFE_EDGE.ToString()] = (c, s) => c.KnifeEdgeSettingsChange(s),
                [ProgrammableCalculationNames.MOVING_SLIT.ToString()] = (c, s) => c.MovingSlitSettingsChange(s),
                [ProgrammableCalculationNames.BeamWidthBasis.ToString()] = (c, s) => c.BeamWidthBasisSettingsChange(s),
                [ProgrammableCalculationNames.PercentPeak.ToString()] = (c, s) => c.PercentPeakSettingsChange(s),
                [ProgrammableCalculationNames.PercentTotalClip.ToString()] = (c, s) => c.PercentTotalSettingsChange(s),
                [ProgrammableCalculationNames.SmallestAperture.ToString()] = (c, s) => c.SmallestApertureSettingsChange(s),
                [ProgrammableCalculationNames.PositionalStability.ToString()] = (c, s) => c.PositionalStabilitySettingsChange(s),
                [ProgrammableCalculationNames.WriteToFile.ToString()] = (c, s) => c.WriteToFileSettingsChange(s),
                [ProgrammableCalculationNames.ReadFromFile.ToString()] = (c, s) => c.ReadFromFileSettingsChange(s),
                ["CALIBRATION_OFFSETS"] = (c, s) => c.CalibrationOffsetSettingsChange(s),
                ["BEAM_WIDTH_BASIS"] = (c, s) => c.BeamWidthBasisSettingsChange(s),
            };

        /// <summary>
        /// GetSettings hands out this same stored instance, so edits made through it change the
        /// stored settings without any notification.
        /// </summary>
        private readonly Dictionary<string, IPersistentStateDictionary> _nodes = new Dictionary<string, IPersistentStateDictionary>();
        private readonly ServerChangeCollection<IProgrammableCalculationChange> _callbacks =
            new ServerChangeCollection<IProgrammableCalculationChange>(nameof(ProgrammableSettingsManager));
        private readonly Action _changed;

        /// <param name="changed">Called after every change.</param>
        public ProgrammableSettingsManager(Action changed)
        {
            _changed = changed;
        }

        public IEnumerable<string> Nodes
        {
            get
            {
                // Returns a copied list of names, so the caller can enumerate it while nodes are
                // being added.
                lock (_nodes)
                    return new List<string>(_nodes.Keys);
            }
        }

        public IPersistentStateDictionary GetSettings(string node)
        {
            // An unknown node gives a fresh empty dictionary that is not stored, so anything
            // written to it is lost.
            lock (_nodes)
                return _nodes.TryGetValue(node, out var settings) ? settings : new PersistentStateDictionary();
        }

        public void AddSettings(string node, IPersistentStateDictionary settings = null)
        {
            lock (_nodes)
            {
                // The node is created on first use, even when settings is null.
                if (!_nodes.TryGetValue(node, out var stored))
                    _nodes[node] = stored = new PersistentStateDictionary();

                // Merges key by key: a key that is present replaces the stored value, and stored
                // keys absent from settings keep theirs. Adding {a=2} to {a=1, b=5} leaves {a=2,
                // b=5}.
                foreach (var setting in settings ?? new PersistentStateDictionary())
                    stored[setting.Key] = setting.Value;
            }

            // Notifications run outside the lock and are sent even when nothing changed. Node
            // names must match exactly, case included.
            if (Changes.TryGetValue(node, out var change))
                _callbacks.CallAll(c => change(c, this));

            // This is sent after the node's own change, so listeners see the specific change
            // first.
            _callbacks.CallAll(c => c.SettingsDistribute());

            // The owner's action runs last, after all listeners.
            _changed?.Invoke();
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IProgrammableCalculationChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IProgrammableCalculationChange);
        }

        /// <summary>
        /// Raises every node's change on the callback.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IProgrammableCalculationChange change)
            {
                // Raises every entry of the table whether or not that node holds settings; no
                // distribute notice is sent.
                foreach (var raise in Changes.Values)
                    raise(change, this);
            }
        }
    }
}
