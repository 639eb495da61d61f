/*
 * Reports the share of the current frame's total held by the "powerEnergyTotal" result, and is
 * barred from Measure, Verify and CurveFit applications.
 */
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Interfaces;
using EvsaLix.Application;

namespace ResultsLib.Spatial
{
    [DisallowedApplications(ApplicationTypes.Measure, ApplicationTypes.Verify, ApplicationTypes.CurveFit)]
    public class PercentInAperture : Calculation
    {
        private IResult _apertureTotal;
        private readonly IResult _percentInAperture;

        private IFrame _currentFrame;

        public PercentInAperture() 
        {
            DefaultGroup = "powerEnergy";
            _percentInAperture = AddResult("percentInAperture", ResultType.PercentageValue);

        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            // Calculate divides by this frame's total, so ReceiveData must run before it.
            _currentFrame = frame;
        }

        public override void InitializeDependentResults()
        {
            _apertureTotal = GetDependentResult("powerEnergyTotal");
        }

        public override void Calculate()
        {
            // Floating-point division gives a fraction, for example 250 / 1000 = 0.25; a zero
            // total gives infinity or NaN rather than an exception.
            _percentInAperture.Value = (double)_apertureTotal.Value / _currentFrame.Total;
        }
    }
}
