/*
 * Exposes one read-only recommended z value, with no change callback.
 */
using BeamPeek.Interfaces.BeamPeek;

namespace BeamPeek.Interfaces.ResultEngine {
    public interface IZGenerator {
        double ZRecomendation { get; }
    }
}
