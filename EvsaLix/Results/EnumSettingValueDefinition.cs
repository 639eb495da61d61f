/*
 * Defines a setting of type T by its default, adding no validation of its own.
 */
namespace EvsaLix.Results
{
    public class EnumSettingValueDefinition<T> : SettingValueDefinition<T>
    {
        public EnumSettingValueDefinition(T defaultValue)
            : base(defaultValue)
        {
        }
    }
}
