namespace Mivelin.PowerMeter.ComLM
{
    /// <summary>
    /// Keys of this driver's own interfaces in its trunk (as ToString()).
    /// </summary>
    public enum MivelinPowerMeterInterfaces
    {
        MIVELIN_COM_LM_API,
    }
}
