/*
 * Exports chart series as delimited text to a stream. Each series gets a line stamped with the
 * current date and time, a header naming the series and units, then one row per point with its
 * clock time and its value rounded to three places.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace EvsaLix.UI.Charts
{
    public class ChartDataBuilder : IChartDataBuilder
    {
        public void WriteData(Stream stream, IReadOnlyList<StripChartSeries> series, string units)
        {
            // Disposing the writer also closes the stream passed in.
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                StringBuilder sb = new StringBuilder();

                // The current culture's list separator delimits fields, so the delimiter differs
                // between locales.
                var separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                foreach (var s in series)
                {
                    sb.Append("Date").Append(separator).Append($"{DateTime.Now:dd-MM-yyyy HH:mm:ss}").AppendLine().AppendLine();
                    sb.Append("Timestamp").Append(separator).Append(s.DisplayName + " " + units).Append(separator).AppendLine();
                    foreach (var s1 in s.Values)
                    {
                        sb.Append($"{s1.Timestamp:HH:mm:ss}").Append(separator).Append(Math.Round(s1.Value, 3)).Append(separator).
                           AppendLine();
                    }
                }

                writer.Write(sb);
            }
        }
    }
}
