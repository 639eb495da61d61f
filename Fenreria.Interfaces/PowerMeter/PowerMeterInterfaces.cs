namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// Keys under which a power meter driver's trunk hands out its interfaces (as ToString()).
    /// </summary>
    public enum PowerMeterInterfaces
    {
        POWERMETERSELECTCONNECT,
        POWERMETER,
        POWERMETERENUMERATOR,
        POWERMETERCONFIG,
    }
}
