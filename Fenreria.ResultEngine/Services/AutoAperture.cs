using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// A rectangular aperture within the partition, in fractions of the frame (as the
    /// frame analyzer reads it); off at start.
    /// </summary>
    public class AutoAperture : MarshalByRefObject, IAutoAperture
    {
        public bool IsEnabled { get; set; }

        public double WidthPercent { get; set; } = 1;

        public double HeightPercent { get; set; } = 1;

        public double CenterXPercent { get; set; } = 0.5;

        public double CenterYPercent { get; set; } = 0.5;
    }
}
