using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;

namespace BeamPeekCommon
{
    /// <summary>
    /// Represents a detected device
    /// </summary>
    public class BPInfo : IBPInfo
    {
        /// <summary>
        /// Construct a BPInfo instance
        /// </summary>
        /// <param name="port">Unique device port</param>
        /// <param name="sn">Device serial number</param>
        /// <param name="id">Name of the device</param>
        /// <param name="inUse">Determines if the device is currently used</param>
        public BPInfo(ISerialPort port, string sn, string id, bool inUse = false)
        {
            // Values are set once here and never change, so InUse reflects only the state passed
            // in at construction.
            Port = port;
            SN = sn;
            ID = id;
            InUse = inUse;
        }

        /// <summary>
        /// Unique device port
        /// </summary>
        public ISerialPort Port { get; }

        /// <summary>
        /// Device serial number
        /// </summary>
        public string SN { get; }

        /// <summary>
        /// Device ID
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Display name of the device
        /// </summary>
        public string DisplayName
        {
            get
            {
                // When ID is null or empty the display name is the serial number alone, so a
                // device without a name still shows something; otherwise it reads as ID followed
                // by "#" and the serial number, e.g. ID "Cam" and SN "123" give "Cam #123".
                if (string.IsNullOrEmpty(ID))
                    return SN;
                else
                    return $"{ID} #{SN}";
            }
        }

        /// <summary>
        /// Determines if the device is currently being used
        /// </summary>
        public bool InUse { get; }
    }
}
