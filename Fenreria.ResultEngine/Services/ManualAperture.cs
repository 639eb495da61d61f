using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// A rectangular aperture the user places within the partition, in fractions of the frame;
    /// off at start.
    /// </summary>
    public class ManualAperture : MarshalByRefObject, IManualAperture
    {
        public bool IsEnabled { get; set; }

        public double WidthPercent { get; set; } = 1;

        public double HeightPercent { get; set; } = 1;

        public double CenterXPercent { get; set; } = 0.5;

        public double CenterYPercent { get; set; } = 0.5;
    }
}
