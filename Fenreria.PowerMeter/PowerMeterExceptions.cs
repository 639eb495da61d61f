using System;

namespace Fenreria.PowerMeter
{
    /// <summary>
    /// A meter that cannot be selected or connected as asked.
    /// </summary>
    public class PowerMeterArgumentException : ArgumentException
    {
        public PowerMeterArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A call that needs a selected meter while none is.
    /// </summary>
    public class PowerMeterNotSelectedException : InvalidOperationException
    {
        public PowerMeterNotSelectedException(string message) : base(message)
        {
        }
    }
}
