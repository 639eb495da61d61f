/*
 * Computes the beam ellipse's eccentricity from BeamWidthX and BeamWidthY as sqrt(major² −
 * minor²)/major, taking whichever width is larger as the major axis. The result is hidden from
 * construction on.
 */
using System;
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;

namespace ResultsLib.Spatial
{
    public class Eccentricity : Calculation
    {
        private IResult _eccentricity;
        private IResult _beamWidthX;
        private IResult _beamWidthY;

        public Eccentricity() : base()
        {
            Name = "Eccentricity_DoesNotForceOffAxis";
            DefaultGroup = "spatial";

            _eccentricity = AddResult("Eccentricity_DoesNotForceOffAxis",  ResultType.Unitless);
            _eccentricity.ISO = true;
            _eccentricity.ISOReference = "13694 3.25";
            _eccentricity.Hide();
        }

        public override void InitializeDependentResults()
        {
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
        }

        public override void Calculate()
        {

            // Both casts require the width results to have values.
            double w1 = (double)_beamWidthX.Value;
            double w2 = (double)_beamWidthY.Value;

            // identify major and minor axis and calculate eccentricity
            if (w1 > w2)
             _eccentricity.Value = Math.Sqrt(Math.Pow(w1, 2) - Math.Pow(w2, 2)) / w1; // major axis is already in width 1
            else
            _eccentricity.Value =  Math.Sqrt(Math.Pow(w2, 2) -  Math.Pow(w1, 2)) / w2; // major axis is in width2
        }
    }
}
