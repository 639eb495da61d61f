namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Keys of the data-source trunk, and the state key of the hardware settings.
    /// </summary>
    public enum DataSourceInterfaces
    {
        CAPTURE,
        CONSUMER,
        SOURCE_SELECT_CONNECT,
        DS_FINDER,
        FRAMEBUFFER,
        FRAME_COMPUTER_MANAGER,
        START_STOP_SOURCE,
        AUTOX,
        BLOOMING_ENABLER,
        CHANNEL_BUILDER,
        HardwareSettings
    }
}
