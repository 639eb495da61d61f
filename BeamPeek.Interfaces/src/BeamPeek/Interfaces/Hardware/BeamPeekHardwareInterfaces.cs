/*
 * Three enums of hardware keys: five interfaces, one device state and three calibration values,
 * each numbered from 0 in listed order.
 */
namespace BeamPeek.Interfaces.Hardware
{
    public enum BeamPeekHardwareInterfaces
    {
        ENUMERATOR,
        PORT_FINDER,
        PORT_INJECTOR,
        DEVICE,
        PORT_COMMUNICATOR
    }

    public enum BeamPeekHardwareStates
    {
        DEVICE
    }

    public enum CalibrationStates
    {
        XOFFSET,
        YOFFSET,
        FOCALPLANE,
    }
}
