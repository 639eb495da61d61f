using System.Collections.Generic;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// Lists the meters attached to the computer.
    /// </summary>
    public interface IPowerMeterEnumerator
    {
        IList<IPMInfo> EnumeratePowerMeters();
    }

    /// <summary>
    /// One attached meter. FileName names the driver that serves it.
    /// </summary>
    public interface IPMInfo
    {
        string SerialNumber { get; }
        string DisplayName { get; }
        string ModelNumber { get; }
        string FileName { get; }
        IList<IChannelInfo> ChannelInfo { get; }
    }

    /// <summary>
    /// One sensor head of a meter; IDString starts with "Ch" and the channel number from 1.
    /// </summary>
    public interface IChannelInfo
    {
        string IDString { get; }
        string NameString { get; }
        string SerialNumber { get; }
    }
}
