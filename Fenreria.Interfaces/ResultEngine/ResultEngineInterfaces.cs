namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Keys of the result engine's services ("Key" or "Key.partition"). Callers spell one
    /// service several ways; the spellings of one service share a value, so they name one key.
    /// </summary>
    public enum ResultEngineInterfaces
    {
        /// <summary>The programmable settings manager (IManageProgrammableSettings).</summary>
        RESULT_SETTINGS = 1,
        ProgrammableSettingsManager = RESULT_SETTINGS,
        ServerIProgrammableCalculationConfiguration = RESULT_SETTINGS,
        ResultSettingsManager = RESULT_SETTINGS,
        ResultSettings = RESULT_SETTINGS,
        ResultManager = RESULT_SETTINGS,
        ProgrammableSettings = RESULT_SETTINGS,
        IManageProgrammableSettings = RESULT_SETTINGS,

        /// <summary>The on-axis indicator of a partition (IIndicateOnAxis), "Key.partition".</summary>
        IndicateOnAxis = 2,
        LOCATION_ON_AXIS = IndicateOnAxis,
        OnAxis = IndicateOnAxis,
        OnAxisIndicator = IndicateOnAxis,
        EllipticalAnalysis = IndicateOnAxis,
        OffAxisIndicator = IndicateOnAxis,

        /// <summary>The energy monitor (IEnergyMonitor).</summary>
        EnergyMonitor = 3,
        ServerIEnergyMonitor = EnergyMonitor,

        Crosshair = 4,

        /// <summary>The cursor of a partition (ICursor), "Key.partition".</summary>
        Cursor = 5,
        ICursorTrunk = Cursor,

        /// <summary>A partition by name (IPartition), "Partition.name".</summary>
        Partition = 6,

        /// <summary>A result of the default partition by name (IResult), "Results.name".</summary>
        Results = 7,
        BuiltIn = Results,
        BEAM_WIDTH = Results,
        BeamPeek = Results,

        /// <summary>The auto aperture of a partition (IAutoAperture).</summary>
        AUTO_APERTURE = 8,
        AutoAperture = AUTO_APERTURE,
        IAutoApertureTrunk = AUTO_APERTURE,

        /// <summary>The result processor of a partition (IResultProcessor), "Key.partition".</summary>
        ResultProcessorInterface = 9,

        /// <summary>The body of the legacy orientation (IOrientationLegacyCalculation).</summary>
        LEGACY_ORIENTATION = 10,

        /// <summary>The partition manager (IPartitionManager).</summary>
        PARTITION_MANAGER = 11,
        IProcessPartitionManagerTrunkLabel = PARTITION_MANAGER,

        /// <summary>The calculation settings container (IProgrammableSettingsContainer).</summary>
        RESULT_SETTINGS_CONTAINER = 12,
        ICalculationSettings = RESULT_SETTINGS_CONTAINER,
        /// <summary>The result engine's trunk, on the application trunk.</summary>
        RESULT_ENGINE = 13,
        /// <summary>The result translator's trunk, on the application trunk.</summary>
        ResultTranslatorTrunk = 14,
        /// <summary>The factory of the calculations (IResultFactory).</summary>
        IResultFactoryTrunk = 15,
        /// <summary>The statistics of every result (IMasterStatistic).</summary>
        IMasterStatistic = 16,
        /// <summary>Tells when the processors start and finish a frame (IMonitorProcesses).</summary>
        ProcessorMonitor = 17,
        IMonitorProcesses = ProcessorMonitor,
        /// <summary>The manual aperture of a partition (IManualAperture), "Key.partition".</summary>
        ManualAperture = 18,
        IManualAperture = ManualAperture,
        /// <summary>The optical scale (IOpticalScale).</summary>
        OpticalScale = 19,
        IOpticalScale = OpticalScale,
    }
}
