namespace EvsaLix.Results
{
    /// <summary>
    /// The default of a setting and the values it accepts.
    /// </summary>
    public abstract class SettingValueDefinition<T>
    {
        protected SettingValueDefinition(T defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public T DefaultValue { get; }

        public virtual bool IsValid(T value) => true;
    }
}
