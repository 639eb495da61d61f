namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Keys of the data-source trunk, and the state key of the hardware settings. Callers spell
    /// one service several ways; the spellings of one service share a value, so they name one key.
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
        HardwareSettings,
        /// <summary>The data-source trunk itself, on the application trunk.</summary>
        ISupportInterfaceX,
        /// <summary>The frame processor: summing and averaging (IProcessor).</summary>
        IDSProcessorTrunk,
        /// <summary>The baseline calibration (IUltracal).</summary>
        IUltracal,
        /// <summary>The video trigger (IVideoTrigger).</summary>
        IDataSourceHW2CoreLogicTrigger,
        /// <summary>The way to the data server (IConsoleChannel).</summary>
        IConsoleChannel,
        ICaptureTrunk = CAPTURE,
        IHandleIncoming = CONSUMER,
        ISourceSelectConnect = SOURCE_SELECT_CONNECT,
        IDataSourceFinder = DS_FINDER,
        IFrameBufferTrunk = FRAMEBUFFER,
        IManageFrameComputers = FRAME_COMPUTER_MANAGER,
        ISourceStartStopTrunk = START_STOP_SOURCE,
        IChannelBuilderTrunk = CHANNEL_BUILDER,
    }
}
