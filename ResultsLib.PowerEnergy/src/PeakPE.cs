using EvsaLix.Application;
using EvsaLix.Results;

using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace ResultsLib.PowerEnergy
{
    /// <summary>
    /// Applies a multiplier to the peak, min, and total measurements for power/energy.
    /// </summary>
    public class PeakPE : Calculation2DPE
    {
        /// <summary>
        /// Total power/energy result reference.
        /// </summary>
        IResult _total;

        /// <summary>
        /// Peak power/energy result reference.
        /// </summary>
        IResult _peak;

        /// <summary>
        /// Min power/energy result reference.
        /// </summary>
        IResult _min;

        /// <summary>
        /// Total power/energy result.
        /// </summary>
        private readonly IResult _totalPE;

        /// <summary>
        /// Peak power/energy result.
        /// </summary>
        private readonly IResult _peakPE;

        /// <summary>
        /// Min power/energy result.
        /// </summary>
        private readonly IResult _minPE;

        public PeakPE()
        {
            Name = "PeakPE";
            DefaultGroup = "powerEnergy";

            _totalPE = AddResult("powerEnergyTotal_PE_", ResultType.Energy);
            _totalPE.ISO = true;
            _totalPE.ISOReference = "11145 3.21, 3.44";

            _peakPE = AddResult("powerEnergyPeak_PE_", ResultType.PeakPE);
            _peakPE.ISO = true;
            _peakPE.ISOReference = "13694 3.1.5";

            _minPE = AddResult("powerEnergyMin_PE_", ResultType.PeakPE);
        }

        public override void InitializeDependentResults()
        {
            base.InitializeDependentResults();

            // These names must match the results added by the peak calculation, which this class
            // reads but does not own.
            this._total = GetDependentResult("powerEnergyTotal");
            this._peak = GetDependentResult("powerEnergyPeak");
            this._min = GetDependentResult("powerEnergyMin");
        }

        /// <summary>
        /// Scales the raw counts from the peak calculation into power or energy units by the shared
        /// multiplier.
        /// </summary>
        public override void Calculate()
        {
            // The base call runs first, ahead of the three products below, so those products use
            // the multiplier it leaves.
            base.Calculate();
            // Nullable arithmetic: when a source value is null, as for an empty frame, the scaled
            // result is also null.
            _totalPE.Value = _total.Value * MultiplierPE;
            _peakPE.Value = _peak.Value * MultiplierPE;
            _minPE.Value = _min.Value * MultiplierPE;
        }
    }
}
