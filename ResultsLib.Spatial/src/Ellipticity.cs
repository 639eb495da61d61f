/*
 * Computes ellipticity as the ratio of BeamWidthY to BeamWidthX, both read from other
 * calculations. The result is hidden from construction on.
 */
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;

namespace ResultsLib.Spatial
{
    public class Ellipticity : Calculation
    {
        private IResult _ellipticity;
        private IResult _beamWidthX;
        private IResult _beamWidthY;
        
        public Ellipticity() : base()
        {
            Name = "Ellipticity_DoesNotForceOffAxis";
            DefaultGroup = "spatial";

            _ellipticity = AddResult("Ellipticity_DoesNotForceOffAxis",  ResultType.Unitless);
            _ellipticity.ISO = true;
            _ellipticity.ISOReference = "13694 3.25";
            _ellipticity.Hide();
        }

        public override void InitializeDependentResults()
        {
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
        }

        public override void Calculate()
        {
            // The ratio is not ordered by size: X = 4 with Y = 2 gives 0.5, while X = 2 with Y = 4
            // gives 2. Lifted nullable division makes it null when either width has no value.
            _ellipticity.Value = _beamWidthY.Value / _beamWidthX.Value; // this is not absolute; don't know yet, which one is bigger
        }
    }
}
