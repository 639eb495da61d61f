/*
 * Request to show a result value in a chart. The identifier is required and checked for null, the
 * host may be null, and ForceOpen can be set after construction.
 */
using EvsaLix.Results;
using System;

namespace EvsaLix.UI.Charts
{
    public sealed class ChartRequest
    {
        public ChartRequest(ResultValueIdentifier identifier, ChartHost host = null)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            Host = host;
        }

        public ResultValueIdentifier Identifier { get; }
        public ChartHost Host { get; }
        public bool ForceOpen { get; set; }
    }
}
