using System.Collections.Generic;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// A state about to be loaded; any listener may cancel the load, giving its reason.
    /// </summary>
    public sealed class StateLoadRequest
    {
        private readonly List<string> _errors = new List<string>();

        public StateLoadRequest(IPersistentStateDictionary state)
        {
            State = state;
        }

        public IPersistentStateDictionary State { get; }

        public bool CancelLoad { get; private set; }

        /// <summary>
        /// The reasons given by the listeners that cancelled, in order.
        /// </summary>
        public IReadOnlyList<string> Errors => _errors;

        public void Cancel(string error)
        {
            CancelLoad = true;
            if (error != null)
            {
                _errors.Add(error);
            }
        }
    }
}
