using System;
using System.Globalization;

namespace EvsaLix.Extensions.ValueTypes
{
    public static class NumberMaskExtensions
    {
        /// <summary>
        /// A numeric edit mask that holds values up to the maximum with the given number of
        /// decimals, e.g. 1500 with 2 decimals gives "###0.00".
        /// </summary>
        public static string GetMask(this double maximum, int decimals)
        {
            var integerDigits = Math.Max(1, Math.Truncate(Math.Abs(maximum)).ToString(CultureInfo.InvariantCulture).Length);
            var mask = new string('#', integerDigits - 1) + "0";
            return decimals > 0 ? mask + "." + new string('0', decimals) : mask;
        }

        public static string GetMask(this int maximum, int decimals)
        {
            return ((double)maximum).GetMask(decimals);
        }
    }
}
