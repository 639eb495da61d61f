/*
 * Chart axis bounds choice: fixed, automatic, or logarithmic.
 */
namespace EvsaLix.UI.Charts
{
    public enum ChartBoundingMode
    {
        Fixed,
        Auto,
        Logarithmic
    }
}
