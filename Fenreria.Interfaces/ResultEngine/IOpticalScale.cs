namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The magnification of the optics in front of the camera: lengths on the frame are divided
    /// by <see cref="ScaleValue"/> where the scale is enabled.
    /// </summary>
    public interface IOpticalScale
    {
        bool Enabled { get; set; }

        double ScaleValue { get; }
    }
}
