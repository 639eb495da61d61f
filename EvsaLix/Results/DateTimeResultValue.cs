/*
 * A result value holding a date and time, shown in the current culture's default format.
 */
using System;
using System.Globalization;

namespace EvsaLix.Results
{
    public class DateTimeResultValue : IResultValue
    {
        public DateTimeResultValue(DateTime value) => Value = value;

        public DateTime Value { get; }

        public override string ToString() => Value.ToString(CultureInfo.CurrentCulture);
    }
}
