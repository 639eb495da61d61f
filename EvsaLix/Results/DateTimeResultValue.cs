using System;

namespace EvsaLix.Results
{
    public class DateTimeResultValue
    {
        public DateTimeResultValue(DateTime value) => Value = value;

        public DateTime Value { get; }
    }
}
