using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PowerMeter;

namespace Fenreria.PowerMeter
{
    /// <summary>
    /// An attached meter as a driver enumerates it. Two infos are equal when they name the same
    /// meter through the same driver, so a meter enumerated again matches the one selected.
    /// </summary>
    [Serializable]
    public class PMInfo : IPMInfo
    {
        /// <param name="wireless">Whether the meter is reached without a cable (USB gives false).</param>
        public PMInfo(string manufacturer, string model, string serial, bool wireless, string fileName)
        {
            Manufacturer = manufacturer;
            ModelNumber = model;
            SerialNumber = serial;
            FileName = fileName;
        }

        public string Manufacturer { get; }
        public string ModelNumber { get; }
        public string SerialNumber { get; }
        public string DisplayName => ToString();
        public string FileName { get; }
        public IList<IChannelInfo> ChannelInfo { get; set; } = new List<IChannelInfo>();

        public override bool Equals(object obj)
        {
            return obj is PMInfo other && other.SerialNumber == SerialNumber && other.ModelNumber == ModelNumber && other.FileName == FileName;
        }

        public override int GetHashCode()
        {
            return (SerialNumber ?? "").GetHashCode() ^ (ModelNumber ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return $"{Manufacturer} {ModelNumber} {SerialNumber}";
        }
    }

    /// <summary>
    /// A sensor head on one channel of a meter.
    /// </summary>
    [Serializable]
    public class ChannelInfo : IChannelInfo
    {
        public string IDString { get; set; }
        public string NameString { get; set; }
        public string SerialNumber { get; set; }
    }
}
