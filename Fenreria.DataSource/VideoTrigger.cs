using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Hands on only the frames whose peak reaches the level's share of full scale; "Off" hands on
    /// every frame.
    /// </summary>
    public class VideoTrigger : IVideoTrigger, ISupportServerChange
    {
        private static readonly string[] Levels = { Interfaces.RawDataSource.Config.VideoTriggerLevel.Off.Value, "10%", "25%", "50%", "75%", "90%" };

        private readonly ServerChangeCollection<IVideoTriggerChange> _callbacks = new ServerChangeCollection<IVideoTriggerChange>();
        private string _level = Interfaces.RawDataSource.Config.VideoTriggerLevel.Off.Value;

        /// <summary>
        /// A level that is not supported is taken as "Off".
        /// </summary>
        public string VideoTriggerLevel
        {
            get => _level;
            set
            {
                _level = Levels.Contains(value) ? value : Levels[0];
                _callbacks.CallAll(cb => cb.VideoTriggerLevelChanged(this));
            }
        }

        public IEnumerable<string> GetSupportedVideoTriggerLevels()
        {
            return Levels.ToList();
        }

        /// <summary>
        /// Whether a raw frame of the pixel depth passes the level.
        /// </summary>
        public bool Passes(int[] raw, int bitsPerPixel)
        {
            var level = _level;
            if (level == Levels[0])
                return true;

            double threshold = double.Parse(level.TrimEnd('%'), CultureInfo.InvariantCulture) / 100 * ((1 << bitsPerPixel) - 1);
            foreach (int value in raw)
            {
                if (value >= threshold)
                    return true;
            }

            return false;
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IVideoTriggerChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IVideoTriggerChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IVideoTriggerChange)?.VideoTriggerLevelChanged(this);
        }
    }
}
