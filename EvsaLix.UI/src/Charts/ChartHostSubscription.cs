/*
 * Pairs a chart host with a disposable. Disposing the subscription disposes that disposable, and
 * the host is only carried along for callers to read.
 */
using System;

namespace EvsaLix.UI.Charts
{
    internal sealed class ChartHostSubscription : IDisposable
    {
        private readonly IDisposable _removeHost;

        public ChartHostSubscription(IDisposable removeHost, ChartHost host)
        {
            Host = host;
            _removeHost = removeHost;
        }

        public ChartHost Host { get; }

        #region IDisposable members

        public void Dispose()
        {
            _removeHost.Dispose();
        }

        #endregion
    }
}
