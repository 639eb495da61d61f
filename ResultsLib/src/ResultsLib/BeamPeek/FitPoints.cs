/*
 * Samples a fitted caustic curve for plotting, using three dependent results: waist width w02,
 * divergence theta02 and waist location z02. Calculate rebuilds the point list only when all three
 * have values, and publishes it through the hidden fitPoints result. If any value is missing, the
 * previous output is left unchanged.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using BeamPeek.Interfaces.ResultEngine;

namespace ResultsLib.BeamPeek
{
    public class FitPoints : Calculation, ICausticCalculation
    {
        private IResult _fitPoints;
        private IResult _waistWidth;
        private IResult _divergence;
        private IResult _waistLocation;
        private List<CausticDataPoint> _points = new List<CausticDataPoint>();

        public FitPoints()
        {
            Name = "Fit Points Result";
            _fitPoints = AddResult("fitPoints", ResultType.XY);
            _fitPoints.Hide();
        }

        public override void Calculate()
        {
            if (!_waistLocation.Value.HasValue || !_waistWidth.Value.HasValue || !_divergence.Value.HasValue)
                return;

            _points.Clear();
            // Uses integer z steps from -20 through 89, giving 110 points.
            for (var i = -20; i < 90; i++)
            {
                _points.Add(new CausticDataPoint(i, CausticFunction(i)));
            }

            _fitPoints.OValue = _points;
        }

        public override void ClearResultValues()
        {
            base.ClearResultValues();
            _points.Clear();
        }

        public override void InitializeDependentResults()
        {
            _waistWidth = GetDependentResult("w02");
            _divergence = GetDependentResult("theta02");
            _waistLocation = GetDependentResult("z02");
        }


        /// <summary>
        /// Evaluates 1000 * sqrt((w/1000)^2 + theta^2 * (z - z0)^2). At z equal to z0 it returns
        /// the waist width: w = 2000 gives 1000 * sqrt(4) = 2000.
        /// </summary>
        private double CausticFunction(double z)
        {
            double firstTerm = (_waistWidth.Value * _waistWidth.Value / 1000000).Value;
            double secondTerm = (_divergence.Value * _divergence.Value).Value;
            double diffTerm = (z - _waistLocation.Value).Value;
            double subTerm = (z - _waistLocation.Value).Value;

            return 1000 * Math.Sqrt(firstTerm + secondTerm * diffTerm * subTerm);
        }
    }
}
