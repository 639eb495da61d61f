/*
 * An immutable pair of integer pixel coordinates, X and Y.
 */
namespace EvsaLix.Profiling
{
    public readonly struct PixelPosition
    {
        public PixelPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }
}
