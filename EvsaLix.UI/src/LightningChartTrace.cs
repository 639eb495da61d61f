/*
 * Shares one trace source for chart diagnostics and tags messages with the chart Id, so "Disposing
 * chart" for Id 3 becomes that text, a newline, a tab and ChartId=3.
 */
using System;
using EvsaLix.Diagnostics;

namespace EvsaLix.UI
{
    internal static class LightningChartTrace
    {
        static LightningChartTrace()
        {
            Source = new TraceHelper(new System.Diagnostics.TraceSource("Fenreria.UI.LightningChart.Trace"));
        }

        public static TraceHelper Source { get; }

        public static String GetLightningChartTrace(LightningChartProxy chartProxy, Func<String> message) => message() + Environment.NewLine + "\tChartId=" + chartProxy.Id;
    }
}
