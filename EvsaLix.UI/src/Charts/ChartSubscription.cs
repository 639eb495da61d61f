using System;
using EvsaLix.Extensions;

namespace EvsaLix.UI.Charts
{
    /// <summary>
    /// A subscription to a chart.
    /// </summary>
    public sealed class ChartSubscription : DisposableBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="removeChart">Remove the chart.</param>
        /// <param name="chartIdentifier">The chart identifier..</param>
        internal ChartSubscription(IDisposable removeChart, ChartIdentifier chartIdentifier)
        {
            if (removeChart == null) throw new ArgumentNullException(nameof(removeChart));

            Identifier = chartIdentifier;

            // Disposing this subscription also disposes removeChart. In the controller, that
            // releases both the chart reference and the host reference.
            removeChart.DisposeWith(this);
        }

        /// <summary>
        /// The chart identifier.
        /// </summary>
        public ChartIdentifier Identifier { get; }
    }
}
