using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;

namespace BeamPeek.DataSource
{
    /// <seealso cref="Fenreria.Interfaces.RawDataSource.Config.IAutoXCalculator" />
    public class BPExposureCalculator : IAutoXCalculator
    {
        private readonly IConsumer _consumer;
        private IEGB _egb;

        /// <summary>
        /// Maximum range for a single video frame
        /// </summary>
        public const int MAX_RANGE = 2032140288;

        /// <summary>
        /// Minimum range for a single video frame
        /// </summary>
        public const int MIN_RANGE = 1711276032;

        /// <summary>
        /// Targeted exposure range for a single video frame
        /// </summary>
        public const int TARGET_RANGE = 1925185536;

        /// <summary>
        /// Factor for increasing/decreasing exposure in steps
        /// </summary>
        public const double SCALING_FACTOR = 20000.0;

        /// <summary>
        /// Initializes a new instance of the <see cref="BPExposureCalculator"/> class.
        /// </summary>
        /// <param name="dsTrunk">The ds trunk.</param>
        /// <exception cref="System.InvalidOperationException">
        /// BPExposureCalculator could not get IConsumer
        /// </exception>
        public BPExposureCalculator(ISupportGetInterfaceX dsTrunk)
        {
            _consumer = dsTrunk.GetInterfaceX("CONSUMER") as IConsumer ?? throw new InvalidOperationException("BPExposureCalculator could not get IConsumer");
        }

        /// <summary>
        /// Calculates the specified maximum value.
        /// </summary>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="status">The status.</param>
        /// <exception cref="Fenreria.DataSource.ExposureGainCalculatorException"></exception>
        public void Calculate(int maxValue, out ProcessingStatus status)
        {
            ISupportGetInterfaceX rdsTrunk = _consumer.RawDataSourceTrunk ?? throw new InvalidOperationException("BPExposureCalculator could not get raw data source trunk");
            // The EGB is fetched again on every call because the raw data source trunk changes
            // when the data source changes.
            _egb = rdsTrunk.GetInterfaceX("EGB") as IEGB ?? throw new InvalidOperationException("BPExposureCalculator failed to get EGB");

            _egb.GetExposureRange(out double minExp, out double maxExp, out double defaultValue, out string expTU);
            // All steps below assume milliseconds; any other unit throws instead of scaling by a
            // wrong amount.
            if (expTU != "ms")
                throw new ExposureGainCalculatorException($"No calculation implementation for exposure in units of \"{expTU}\"");

            // Example: a range of 0 to 1000 ms gives a minimum step of 1000 / 20000 = 0.05 ms.
            double minStep = Math.Round((maxExp - minExp) / SCALING_FACTOR, 3); // Defines the MINIMUM unit by which we should change exposure, as determined by the camera spec
            double originalExp = _egb.Exposure;
            double newExp = originalExp;
            status = ProcessingStatus.OK;

            // Inside the band the exposure is left alone, and status stays OK.
            if (maxValue <= MAX_RANGE && maxValue >= MIN_RANGE)
            {
                UpdateProcessingStatus(originalExp, ref status);
                return;
            }

            if (maxValue > MAX_RANGE)
            {
                // Saturation halves the exposure, but by at least minStep, and never below minExp.
                newExp = originalExp / 2;
                if (originalExp - newExp <= minStep)
                    newExp = originalExp - minStep;

                _egb.Exposure = newExp < minExp ? minExp : newExp;
                UpdateProcessingStatus(originalExp, ref status);
                return;
            }

            // Fallback step when there is no peak or the exposure is already at the minimum; both
            // of these would make the ratio below useless.
            newExp = originalExp + ((minExp + maxExp) / 10.0);
            double diffLastStep = originalExp - minExp;

            if (maxValue != 0 && diffLastStep != 0)
            {
                // The exposure above the minimum is scaled so the peak moves toward the target.
                // For example, a peak at half the target doubles originalExp minus minExp.
                double ratio = TARGET_RANGE / (double)maxValue;

                newExp = (ratio * diffLastStep) + minExp;
            }
            // A rise of at least minStep is forced so the loop does not stall, and the result is
            // capped at maxExp.
            if (newExp - originalExp <= minStep)
                newExp = originalExp + minStep;

            _egb.Exposure = newExp > maxExp ? maxExp : newExp;
            UpdateProcessingStatus(originalExp, ref status);
        }

        private void UpdateProcessingStatus(double originalExp, ref ProcessingStatus status)
        {
            // UPDATED means the camera accepted a different exposure. It stays OK when clamping
            // leaves the value unchanged.
            if (originalExp != _egb.Exposure)
                status = ProcessingStatus.UPDATED;
        }
    }
}
