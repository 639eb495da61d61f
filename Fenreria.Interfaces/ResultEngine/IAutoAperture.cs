using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A rectangular aperture that limits the lines the calculations read; sizes and centre are
    /// fractions of the frame. Changes call <see cref="IApertureChange"/>.
    /// </summary>
    public interface IAutoAperture : ISupportServerChange
    {
        bool IsEnabled { get; set; }

        double WidthPercent { get; set; }

        double HeightPercent { get; set; }

        double CenterXPercent { get; set; }

        double CenterYPercent { get; set; }

        /// <summary>
        /// The width in pixels of the frame last computed; 0 before the first frame.
        /// </summary>
        double Width { get; }

        double Height { get; }

        /// <summary>
        /// The centre in pixels of the frame last computed (pixel edges, so the centre of pixel 0 is 0.5).
        /// </summary>
        double CenterX { get; }

        double CenterY { get; }

        /// <summary>
        /// The angle of the aperture's axes, in radians.
        /// </summary>
        double Rotation { get; }

        ApertureShape Shape { get; }
    }
}
