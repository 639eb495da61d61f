using System;

namespace EvsaLix.Results
{
    /// <summary>
    /// Settings shared by calculations and the program, by typed key. A registered setting starts
    /// at its default; a change outside its accepted values is refused.
    /// </summary>
    public interface ICalculationSettingsContainer
    {
        event EventHandler<CalculationSettingChangeEventArgs> SettingChanged;

        void RegisterSetting<T>(CalculationSetting<T> setting);

        /// <summary>
        /// False when the setting has neither a value nor a registered default.
        /// </summary>
        bool TryGetSettingValue<T>(CalculationSettingKey<T> key, out T value);

        void ChangeSettingValue<T>(CalculationSettingKey<T> key, T value);
    }
}
