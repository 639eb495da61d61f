/*
 * Names eight result-engine parts, numbered 0 to 7 in listed order; DATASOURCE_TRUNK is 4 here but
 * 1 in BeamPeekInterfaces, which is a separate enum type.
 */
namespace BeamPeek.Interfaces.ResultEngine
{
    public enum BeamPeekResultEngineInterfaces
    {
        RUN_MANAGER,
        CAUSTIC_DATA_MANAGER,
        FRAME_CAPTURE,
        FRAME_ANALYZER,
        DATASOURCE_TRUNK,
        CURVE_FIT_NOTIFIER,
        Z_GENERATOR,
        DAMAGE_CALCULATOR
    }
}
