/*
 * Writes strip chart series, together with their units, to a stream.
 */
using System.Collections.Generic;
using System.IO;

namespace EvsaLix.UI.Charts
{
    public interface IChartDataBuilder
    {
        void WriteData(Stream stream, IReadOnlyList<StripChartSeries> series, string units);
    }
}
