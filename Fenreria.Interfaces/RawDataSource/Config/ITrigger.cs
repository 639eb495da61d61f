using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// A camera's hardware trigger. With TriggerIn on the camera takes a frame TriggerInDelay after
    /// each edge of its polarity on the trigger input, and none without; with TriggerOut on it
    /// gives a pulse TriggerOutDelay after each frame starts. Changes call
    /// <see cref="ITriggerChange"/>.
    /// </summary>
    public interface ITrigger
    {
        bool TriggerIn { get; set; }

        TriggerPolarity TriggerInPolarity { get; set; }

        /// <summary>
        /// In the unit GetTriggerInDelayRange gives, clamped to the range.
        /// </summary>
        double TriggerInDelay { get; set; }

        void GetTriggerInDelayRange(out double min, out double max, out string unit);

        bool SupportsTriggerOut { get; }

        bool TriggerOut { get; set; }

        double TriggerOutDelay { get; set; }

        void GetTriggerOutDelayRange(out double min, out double max, out string unit);
    }

    /// <summary>
    /// Told when a setting of a trigger (the sender) changes.
    /// </summary>
    public interface ITriggerChange : IServerChange
    {
        void TriggerInChanged(object sender);

        void TriggerOutChanged(object sender);

        void TriggerInPolarityChanged(object sender);

        void TriggerInDelayChanged(object sender);

        void TriggerInDelayRangeChanged(object sender);

        void TriggerOutDelayChanged(object sender);
    }
}
