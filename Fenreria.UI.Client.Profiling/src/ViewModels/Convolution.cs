/*
 * Convolution choices: none, or one of several low-pass filter kernels.
 */
namespace Fenreria.UI.Client.ViewModels
{
    public enum Convolution
    {
        None,
        LPF3X3,
        LPF5X5,
        LPF7X7,
        LPF2_3X3,
        LPF3_3X3
    }
}
