/*
 * Limits a double setting to a closed range: with minimum 0 and maximum 100, IsValid accepts 0 and
 * 100 but refuses 100.5; NaN fails both tests.
 */
namespace EvsaLix.Results
{
    /// <summary>
    /// A number setting limited to minimum..maximum.
    /// </summary>
    public class DoubleSettingValueDefinition : SettingValueDefinition<double>
    {
        public DoubleSettingValueDefinition(double defaultValue, double minimum, double maximum)
            : base(defaultValue)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }

        public double Maximum { get; }

        public override bool IsValid(double value) => value >= Minimum && value <= Maximum;
    }
}
