namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A rectangular aperture that limits the lines the calculations read; sizes and centre are
    /// fractions of the frame.
    /// </summary>
    public interface IAutoAperture
    {
        bool IsEnabled { get; set; }

        double WidthPercent { get; set; }

        double HeightPercent { get; set; }

        double CenterXPercent { get; set; }

        double CenterYPercent { get; set; }
    }
}
