/*
 * Keeps each setting's definition and its current value in two tables keyed by the key name, both
 * guarded by the lock on the value table. A change is checked against the registered definition
 * and ignored when equal to the stored value. Otherwise it is stored and reported through
 * SettingChanged once the lock is released.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The engine's calculation settings by key name.
    /// </summary>
    public class CalculationSettingsContainer : MarshalByRefObject, IProgrammableSettingsContainer
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public event EventHandler<CalculationSettingChangeEventArgs> SettingChanged;

        public void RegisterSetting<T>(CalculationSetting<T> setting)
        {
            lock (_values)
            {
                _settings[setting.Key.Name] = setting;
                // A value already stored is kept; only a missing one takes the default.
                if (!_values.ContainsKey(setting.Key.Name))
                    _values[setting.Key.Name] = setting.Definition.DefaultValue;
            }
        }

        public bool TryGetSettingValue<T>(CalculationSettingKey<T> key, out T value)
        {
            lock (_values)
            {
                // The stored value must be a T: a boxed int asked for as double is not found,
                // giving default and false.
                var found = _values.TryGetValue(key.Name, out var stored) && stored is T;
                value = found ? (T)stored : default(T);
                return found;
            }
        }

        public void ChangeSettingValue<T>(CalculationSettingKey<T> key, T value)
        {
            lock (_values)
            {
                // Only a registered definition of the same T checks the value; an unregistered key
                // takes any value.
                if (_settings.TryGetValue(key.Name, out var setting) && setting is CalculationSetting<T> typed && !typed.Definition.IsValid(value))
                    throw new ArgumentOutOfRangeException(nameof(value), value, key.Name + " does not take this value");

                if (_values.TryGetValue(key.Name, out var stored) && Equals(stored, value))
                    return;

                _values[key.Name] = value;
            }

            SettingChanged?.Invoke(this, new CalculationSettingChangeEventArgs(key));
        }
    }
}
