namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// Keys under which a power meter driver's trunk hands out its interfaces (as ToString()).
    /// On a camera's trunk POWERMETER (in any spelling) is the power meters' trunk. The spellings
    /// of one key share a value.
    /// </summary>
    public enum PowerMeterInterfaces
    {
        POWERMETERSELECTCONNECT,
        POWERMETER,
        POWERMETERENUMERATOR,
        POWERMETERCONFIG,
        PowerMeterSelectConnect = POWERMETERSELECTCONNECT,
        PowerMeter = POWERMETER,
        POWERMETER_TRUNK = POWERMETER,
        ISupportInterfaceX = POWERMETER,
        PowerMeterEnumerator = POWERMETERENUMERATOR,
        Config = POWERMETERCONFIG,
    }
}
