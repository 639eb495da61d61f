namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// Results of the power meter API, one per error the COM library reports. PM_NO_ERROR,
    /// PM_NO_SENSOR are the names callers test for PM_OK and an empty channel.
    /// </summary>
    public enum PMReturnType
    {
        PM_OK = 0,
        PM_NO_ERROR = PM_OK,
        UNKNOWN_ERROR,
        PM_ERROR_NULL_POINTER,
        PM_ERROR_USB_DEVICE_NOT_FOUND,
        PM_ERROR_SENSOR_EMPTY_EEPROM,
        PM_ERROR_COM_ERROR,
        PM_ERROR_ILLEGAL_HANDLE,
        INVALID_HANDLE,
        REQUIRED_FIRMWARE_VERSION,
        VFW_E_NOT_CONNECTED,
        PM_ERROR_INVALID_MODIFIER,
        PM_ERROR_USB_DEVICE_NOT_READY,
        PM_ERROR_SENSOR_SENSOR_NOT_ATTACHED,
        PM_NO_SENSOR = PM_ERROR_SENSOR_SENSOR_NOT_ATTACHED,
        PM_ERROR_SENSOR_CALIBRATION_LOAD,
        PM_ERROR_SENSOR_SENSOR_NOT_FOUND,
        PM_ERROR_SENSOR_SENSOR_NO_2_WAY_COMM,
        PM_ERROR_SENSOR_BATTERY_DEAD,
        NO_MORE_DATA,
        E_NOTIMPL,
        PM_ERROR_DATA_OVERFLOW,
        INVALID_USB_PRODUCT_ID,
        E_ACCESSDENIED,
        UNSUPPORTED_DEVICE,
        INCOMPATIBLE_FIRMWARE_VERSION,
        INVALID_USB_DRIVER_VERSION,
        /// <summary>
        /// A scan refused because a device is in use; the API maps no library error to it.
        /// </summary>
        PM_DEVICE_OPEN,
    }
}
