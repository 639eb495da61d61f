namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// State keys of the selected channel.
    /// </summary>
    public enum ChannelInfoState
    {
        Channel,
    }

    /// <summary>
    /// State keys of the selected meter: its scale and its configuration's own state.
    /// </summary>
    public enum PMInfoState
    {
        Scale,
        PMState,
    }

    /// <summary>
    /// State keys of a meter's configuration.
    /// </summary>
    public enum PowerMeterConfigurationState
    {
        Range,
        WaveLength,
    }
}
