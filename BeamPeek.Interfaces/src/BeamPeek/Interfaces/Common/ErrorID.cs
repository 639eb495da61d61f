/*
 * Lists error codes: fifteen distinct values, from BPCOMFAIL at 0 through Generic at 14 in
 * declaration order, followed by aliases.
 */
namespace BeamPeek.Interfaces.Common {
    public enum ErrorID {
        BPCOMFAIL,
        INVALID_CONFIGURATION,
        NO_AVAILABLE_SERVICES,
        BPCONNFAIL,
        DEVICE_ERROR,
        DATA_SOURCE_ERROR,
        CONNECT_CAMERA,
        CLIENT_CONNECT,
        POWER_METER,
        CONNECT_POWER_METER,
        UNEXPECTED_DISCONNECT,
        POWER_METER_CONFIGURATION_FAILED,
        BEAM_WIDTH_BASIS_CONFIGURATION_FAILED,
        WavelengthOutOfRange,
        Generic,
        // The UI's (005) spellings of the same errors.
        BP_TIMED_OUT = UNEXPECTED_DISCONNECT,
        BP_UNAVAILABLE_SN = CLIENT_CONNECT,
        BP_NO_DISCOVER = BPCONNFAIL,
        BP_TRANSFER_FAILED = CONNECT_CAMERA,
        BP_BAD_READ = BPCOMFAIL,
        BP_BAD_WRITE = DEVICE_ERROR,
        OutOfRangeWavelength = WavelengthOutOfRange,
        ERROR = Generic,
    }
}
