/*
 * Computes the beam's cross-sectional area from the BeamWidthX and BeamWidthY results of other
 * calculations, treating the two widths as the diameters of an ellipse. Configure hides the result
 * in the Tree, Interactive and Phosphor application types.
 */
using System;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;


namespace ResultsLib.Spatial
{
    public class CrossSectionArea : Calculation, IApplicationConfigurable
    {
        private IResult _crossSectionArea;
        private IResult _beamWidthX;
        private IResult _beamWidthY;

        public CrossSectionArea()
        {
            Name = "crossSectionArea";
            DefaultGroup = "spatial";

            _crossSectionArea = AddResult("crossSectionArea", ResultType.Area);
            _crossSectionArea.ISO = true;
            _crossSectionArea.ISOReference = "11145 3.2.1, 3.2.2";

        }

        public override void InitializeDependentResults()
        {
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
        }

        public override void Calculate()
        {
            // An ellipse with diameters wx and wy has area π·wx·wy/4, so widths 2 and 4 give 2π ≈
            // 6.28. Lifted nullable arithmetic makes the area null when either width has no value.
            _crossSectionArea.Value = _beamWidthX.Value * _beamWidthY.Value * Math.PI / 4;
        }

        public void Configure(ApplicationTypes application)
        {
            if (application == ApplicationTypes.Tree || application == ApplicationTypes.Interactive || application == ApplicationTypes.Phosphor)
                _crossSectionArea.Hide();
        }
    }
}
