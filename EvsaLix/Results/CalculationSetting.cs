/*
 * Pairs a typed setting key with its value definition and accessibility; the static Create builds
 * the same object as the constructor but lets the compiler infer T from the key and definition.
 */
namespace EvsaLix.Results
{
    public static class CalculationSetting
    {
        public static CalculationSetting<T> Create<T>(CalculationSettingKey<T> key, SettingValueDefinition<T> definition, SettingAccessibility accessibility)
        {
            return new CalculationSetting<T>(key, definition, accessibility);
        }
    }

    /// <summary>
    /// A setting the calculations share: its key, default, accepted values and who may change it.
    /// </summary>
    public class CalculationSetting<T>
    {
        /// <summary>
        /// No argument is checked, so a null key or definition is stored as given.
        /// </summary>
        public CalculationSetting(CalculationSettingKey<T> key, SettingValueDefinition<T> definition, SettingAccessibility accessibility)
        {
            Key = key;
            Definition = definition;
            Accessibility = accessibility;
        }

        public CalculationSettingKey<T> Key { get; }

        public SettingValueDefinition<T> Definition { get; }

        public SettingAccessibility Accessibility { get; }
    }
}
