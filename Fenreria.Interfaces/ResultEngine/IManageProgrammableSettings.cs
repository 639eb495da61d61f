using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The settings of the programmable calculations, one node each. AddSettings notifies the
    /// node's change (<see cref="IProgrammableCalculationChange"/>) at once, on the caller's thread.
    /// </summary>
    public interface IManageProgrammableSettings : ISupportServerChange
    {
        /// <summary>
        /// The node's settings; an empty dictionary for a node that has none.
        /// </summary>
        IPersistentStateDictionary GetSettings(string node);

        /// <summary>
        /// Merges the settings into the node; with none, only notifies the node's change.
        /// </summary>
        void AddSettings(string node, IPersistentStateDictionary settings = null);
    }
}
