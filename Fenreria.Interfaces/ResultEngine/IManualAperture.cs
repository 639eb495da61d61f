namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A rectangular aperture the user places; while enabled the calculations of its partition
    /// read only the pixels within it. Sizes and centre are fractions of the frame.
    /// </summary>
    public interface IManualAperture
    {
        bool IsEnabled { get; set; }

        double WidthPercent { get; set; }

        double HeightPercent { get; set; }

        double CenterXPercent { get; set; }

        double CenterYPercent { get; set; }
    }
}
