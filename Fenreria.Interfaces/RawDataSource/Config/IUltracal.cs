using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// The baseline calibration: with the beam blocked, dark frames are averaged into a baseline
    /// that is then taken off every frame. Its changes call <see cref="IUltracalChange"/> and
    /// <see cref="IUltracalBeamDetectionChange"/>.
    /// </summary>
    public interface IUltracal : ISupportServerChange
    {
        /// <summary>
        /// Starts a calibration, or ends the one in process (and takes no baseline off).
        /// </summary>
        void ToggleStart();

        bool UltracalInProcess { get; }

        /// <summary>
        /// Whether the frames show the beam blocked; setting it true takes them as dark whatever
        /// they show.
        /// </summary>
        bool BeamBlocked { get; set; }

        /// <summary>
        /// How far the dark frames are averaged, 0 to 100.
        /// </summary>
        double PercentAveraged { get; }

        /// <summary>
        /// Full scale over the noise of the dark frames, in dB.
        /// </summary>
        double SNR { get; }
    }

    /// <summary>
    /// Told when a calibration (the sender) starts or ends, after every five dark frames and when
    /// it fails.
    /// </summary>
    public interface IUltracalChange : IServerChange
    {
        void InProcessChanged(object sender);

        void FiveFramesAveraged(object sender);

        void UltracalFailed(object sender);
    }

    /// <summary>
    /// Told when a calibration (the sender) finds the beam blocked or not.
    /// </summary>
    public interface IUltracalBeamDetectionChange : IServerChange
    {
        void BeamDetectionChanged(object sender);
    }

    /// <summary>
    /// A calibration failed.
    /// </summary>
    public class UltracalException : Exception
    {
        public UltracalException(string message) : base(message)
        {
        }
    }
}
