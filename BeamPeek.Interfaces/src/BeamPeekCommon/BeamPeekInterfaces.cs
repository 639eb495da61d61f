/*
 * Key enums for top-level parts, states and common services, numbered from 0 in listed order.
 * HARDWARE_TRUNK is 0 in BeamPeekInterfaces but 2 in BeamPeekStates, and inserting a member
 * renumbers every later one.
 */
namespace BeamPeekCommon {
    public enum BeamPeekInterfaces {
        HARDWARE_TRUNK,
        DATASOURCE_TRUNK,
        CONNECTION_INITIALIZER,
        WAVELENGTH_CONFIG,
        BEAMWIDTH_BASIS_CONFIG,
        CAUSTIC_SIMULATOR,
        SAVE_LOAD,
        PERSISTER,
        REPORT_GENERATOR,
        POINT_SELECTOR,
        RESULT_ENGINE,
    }

    public enum BeamPeekStates {
        RESULTS_MANAGER,
        ResultEngine,
        HARDWARE_TRUNK,
        WavelengthConfig,
    }

    public enum CommonInterfaces {
        ERROR_LOG,
    }
}
