using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// A rectangular aperture within the partition, in percent of the frame; off at start.
    /// </summary>
    public class AutoAperture : MarshalByRefObject, IAutoAperture
    {
        public bool IsEnabled { get; set; }

        public double WidthPercent { get; set; } = 100;

        public double HeightPercent { get; set; } = 100;

        public double CenterXPercent { get; set; } = 50;

        public double CenterYPercent { get; set; } = 50;
    }
}
