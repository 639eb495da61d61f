/*
 * Computes the principal-axis angle of the beam in radians from the on-axis second moments σx²,
 * σy² and σxy, and marks its hidden result as ISO with a fixed reference.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using System;

namespace ResultsLib.Spatial
{
    /// <summary>
    /// Class to calculate Orientation using Deviation Moments
    /// </summary>
    public class OrientationISO : Calculation
    {
        private IResult orientation;

        private IResult sigmaX2_OnAxis;
        private IResult sigmaY2_OnAxis;
        private IResult sigmaXY_OnAxis;

        public OrientationISO()
        {
            Name = "OrientationISO";
            DefaultGroup = "spatial";

            orientation = AddResult("OrientationISO", ResultType.Value);

            orientation.ISO = true;
            orientation.ISOReference = "11146-3 2.6";
            orientation.Hide();
        }

        public override void InitializeDependentResults()
        {
            sigmaX2_OnAxis = GetDependentResult("SigmaX2_OnAxis");
            sigmaY2_OnAxis = GetDependentResult("SigmaY2_OnAxis");
            sigmaXY_OnAxis = GetDependentResult("SigmaXY_OnAxis");
        }

        public override void Calculate()
        {
            double sigX = (double)sigmaX2_OnAxis.Value;
            double sigY = (double)sigmaY2_OnAxis.Value;
            double sigXY = (double)sigmaXY_OnAxis.Value;

            double theta;

            // Uses θ = ½·atan(2σxy / (σx² − σy²)); when the variances are equal it takes ±π/4 by
            // the sign of σxy, or 0 when σxy is also 0.
            if (sigX != sigY)
                theta = Math.Atan(2 * sigXY / (sigX - sigY)) / 2.0;
            else
                theta = Math.Sign(sigXY) * Math.PI / 4.0;
            
            double orientationAngle = -theta;
            // When σy² exceeds σx², the angle is moved by π/2 to the opposite side of zero, so the
            // result lies in (−π/2, π/2]; for example, σx²=1, σy²=3, σxy=0 gives 0, which then
            // becomes π/2.
            if(sigY > sigX)
            {
                if(orientationAngle<= 0 )
                    orientationAngle += Math.PI / 2.0;
                else
                    orientationAngle -= Math.PI / 2.0;
            }
        
            orientation.Value = orientationAngle;
        }
    }
}
