using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// A trigger on the frames themselves: at a level other than "Off" only frames whose peak
    /// reaches that share of full scale are handed on. Changes call
    /// <see cref="IVideoTriggerChange"/>.
    /// </summary>
    public interface IVideoTrigger
    {
        /// <summary>
        /// One of the supported levels ("Off", or a percentage of full scale such as "50%").
        /// </summary>
        string VideoTriggerLevel { get; set; }

        IEnumerable<string> GetSupportedVideoTriggerLevels();
    }

    /// <summary>
    /// Told when the level of a video trigger (the sender) changes.
    /// </summary>
    public interface IVideoTriggerChange : IServerChange
    {
        void VideoTriggerLevelChanged(object sender);
    }

    /// <summary>
    /// A video trigger level as a value.
    /// </summary>
    public struct VideoTriggerLevel
    {
        public static readonly VideoTriggerLevel Off = new VideoTriggerLevel("Off");

        public VideoTriggerLevel(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }
}
