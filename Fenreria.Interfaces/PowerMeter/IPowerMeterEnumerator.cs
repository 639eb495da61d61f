using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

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
    /// Lists the meters attached to the computer and tells its listeners
    /// (<see cref="IPowerMeterEnumeratorChange"/>) each list it finds.
    /// </summary>
    public interface IPowerMeterEnumerator2 : IPowerMeterEnumerator, ISupportServerChange
    {
    }

    /// <summary>
    /// Told the meters an enumeration found; null before the first.
    /// </summary>
    public interface IPowerMeterEnumeratorChange : IServerChange
    {
        void PowerMetersEnumerated(IList<IPMInfo> powerMeters);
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
