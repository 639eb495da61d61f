using System.Globalization;

namespace EvsaLix.Results
{
    /// <summary>
    /// A number result value, in the result's base units.
    /// </summary>
    public class NumericResultValue : IResultValue
    {
        public NumericResultValue(double value) => Value = value;

        public double Value { get; }

        public override string ToString() => Value.ToString(CultureInfo.CurrentCulture);
    }
}
