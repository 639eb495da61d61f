namespace EvsaLix.Results
{
    /// <summary>
    /// Names a calculation setting; keys are equal when their names are.
    /// </summary>
    public class CalculationSettingKey
    {
        public CalculationSettingKey(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override bool Equals(object obj) => obj is CalculationSettingKey other && other.Name == Name;

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public override string ToString() => Name;

        public static bool operator ==(CalculationSettingKey left, CalculationSettingKey right) => Equals(left, right);

        public static bool operator !=(CalculationSettingKey left, CalculationSettingKey right) => !Equals(left, right);
    }

    /// <summary>
    /// Names a calculation setting whose value is a T.
    /// </summary>
    public class CalculationSettingKey<T> : CalculationSettingKey
    {
        public CalculationSettingKey(string name)
            : base(name)
        {
        }
    }
}
