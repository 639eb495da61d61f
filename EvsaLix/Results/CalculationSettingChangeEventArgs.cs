/*
 * Carries the key of the setting a settings container's SettingChanged event reports.
 */
using System;

namespace EvsaLix.Results
{
    public class CalculationSettingChangeEventArgs : EventArgs
    {
        public CalculationSettingChangeEventArgs(CalculationSettingKey key)
        {
            Key = key;
        }

        public CalculationSettingKey Key { get; }
    }
}
