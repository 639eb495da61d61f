/*
 * Hands out chart colors from a fixed palette in round-robin order, with a shared counter so each
 * call gets the next entry.
 */
using System.Threading;
using System.Windows.Media;

namespace EvsaLix.UI.Charts
{
    public static class ChartColorGenerator
    {
        public static readonly (int r, int g, int b)[] Colors =
        {
            (255, 0, 86), (158, 0, 142), (14, 76, 161), (149, 0, 58),
            (255, 147, 126), (164, 36, 0), (0, 125, 181), (106, 130, 108),
            (0, 174, 126), (194, 140, 159), (190, 153, 112), (0, 143, 156),
            (95, 173, 78), (255, 0, 0), (255, 0, 246), (255, 2, 157),
            (255, 116, 163), (150, 138, 232), (167, 87, 64), (254, 137, 0),
            (189, 198, 255), (1, 208, 255), (187, 136, 0), (117, 68, 177),
            (255, 166, 254), (122, 71, 130), (181, 0, 255), (255, 177, 103),
            (126, 45, 210), (189, 211, 147), (229, 111, 254), (0, 155, 255),
            (0, 118, 255), (133, 169, 0), (0, 185, 23), (120, 130, 49),
            (255, 110, 65), (232, 94, 190)
        };

        /// <summary>
        /// Starts at -1 so the first Increment returns 0 and the first call gets the first palette
        /// entry.
        /// </summary>
        private static long Counter = -1;

        public static Color NextColor()
        {
            // Interlocked gives concurrent callers distinct counter values, and the modulo wraps
            // them into the 38-entry palette; the 39th call sees 38 % 38 = 0 and repeats the first
            // color.
            var nextIndex = Interlocked.Increment(ref Counter) % Colors.Length;
            var (r, g, b) = Colors[nextIndex];
            return Color.FromRgb((byte) r, (byte) g, (byte) b);
        }
    }
}
