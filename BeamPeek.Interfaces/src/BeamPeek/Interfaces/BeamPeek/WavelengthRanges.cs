/*
 * Holds two wavelength ranges as lower and upper integer constants; they don't overlap, since 720
 * is below 1000.
 */
namespace BeamPeek.Interfaces.BeamPeek {
    public static class WavelengthRanges {
        public const int VIS_LOWER = 420;
        public const int VIS_UPPER = 720;

        public const int NIR_LOWER = 1000;
        public const int NIR_UPPER = 1100;
    }
}
