/*
 * Exposes a read-only ZLimit, whose changes IDamageCalculatorChange signals.
 */
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.ResultEngine {
    public interface IDamageCalculator : ISupportServerChange {
        double ZLimit { get; }
    }
}
