/*
 * Colour bar display choice: hidden, text labels, or a gradient.
 */
namespace EvsaLix.UI.BeamDisplay
{
    public enum ColorBarStyle
    {
        Off,
        Text,
        Gradient
    }
}
