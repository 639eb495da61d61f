using System;

namespace Fenreria.DataSource
{
    /// <summary>
    /// An exposure or gain calculator cannot work with the camera's settings.
    /// </summary>
    public class ExposureGainCalculatorException : Exception
    {
        public ExposureGainCalculatorException(string message) : base(message)
        {
        }
    }
}
