namespace BeamPeek.Interfaces.Common {
    /// <summary>
    /// Error codes take implicit values in declaration order, so add new ones at the end to keep
    /// existing numbers.
    /// </summary>
    public enum ErrorID {
        TIMEOUT,
        INVALID_CONFIGURATION,
        NO_AVAILABLE_SERVICES,
        CONNECTION_FAILED,
        DEVICE_ERROR,
        DATA_SOURCE_ERROR,
        CAMERA_CONNECT_FAILED,
        CAMERA_NOT_DETECTED,
        POWER_METER_NOT_DETECTED,
        POWER_METER_CONNECT_FAILED,
        UNEXPECTED_DISCONNECT,
        POWER_METER_CONFIGURATION_FAILED,
        BEAM_WIDTH_BASIS_CONFIGURATION_FAILED,
        INVALID_WAVELENGTH,
    }
}
