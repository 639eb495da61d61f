using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The optics' magnification: none (1), the profiler offering no setting for it; off at start.
    /// </summary>
    public class OpticalScale : MarshalByRefObject, IOpticalScale
    {
        public bool Enabled { get; set; }

        public double ScaleValue => 1;
    }
}
