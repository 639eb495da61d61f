using System;
using System.Globalization;

namespace EvsaLix.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date and time in local time, as the current culture writes them with seconds.
        /// </summary>
        public static string FormatForDisplay(this DateTime value) =>
            (value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value).ToString("G", CultureInfo.CurrentCulture);
    }
}
