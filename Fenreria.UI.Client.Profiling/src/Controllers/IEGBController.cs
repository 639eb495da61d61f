/*
 * Gets and sets black level, exposure and gain, each paired with its allowed range and a change
 * stream.
 */
using EvsaLix.Extensions.ValueTypes;
using System;

namespace Fenreria.UI.Client.Controllers
{
    public interface IEGBController
    {
        int BlackLevel { get; set; }

        Range<int> BlackLevelRange { get; }

        double Exposure { get; set; }

        /// <summary>
        /// Exposure and gain ranges carry units, while the black level range is a plain integer
        /// range.
        /// </summary>
        RangeWithUnits<double> ExposureRange { get; }

        double Gain { get; set; }

        RangeWithUnits<double> GainRange { get; }

        IObservable<int> BlackLevelChange { get; }

        IObservable<double> ExposureChange { get; }

        IObservable<RangeWithUnits<double>> ExposureRangeChange { get; }

        IObservable<double> GainChange { get; }
    }
}
