/*
 * Scales the "avg_Density" result by the base class's MultiplierPE and publishes the product as
 * "avg_PE_Density", a power-density result.
 */
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.ResultEngine;

namespace ResultsLib.PowerEnergy
{
    [DisallowedApplications(ApplicationTypes.HPCamAnalyzer1xxx, ApplicationTypes.DynamicPhaseMeasurement, ApplicationTypes.LegacyHPCam)]
    public class AveragePwrDensityPE : Calculation2DPE
    {
        private Fenreria.Interfaces.ResultEngine.IResult _avgPwrDens;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _avgPwrDensPE;

        public AveragePwrDensityPE()
        {
            Name = "AvgPwrDensityPE";
            DefaultGroup = "powerEnergy";
            _avgPwrDensPE = AddResult("avg_PE_Density", ResultType.PowerDensity);
            _avgPwrDensPE.ISO = true;
            _avgPwrDensPE.ISOReference = "11145 3.20, 3.43";
        }

        public override void InitializeDependentResults()
        {
            // Base initialization runs first, then the density dependency is fetched.
            base.InitializeDependentResults();
            
            if (_avgPwrDensPE != null)
            {
                _avgPwrDens = GetDependentResult("avg_Density");
            }
        }

        public override void Calculate()
        {
            if (_avgPwrDensPE != null)
            {
                // The base calculation runs before the scaling. A null density gives a null
                // result; density 2.5 with MultiplierPE 1000 gives 2500.
                base.Calculate();
                _avgPwrDensPE.Value = _avgPwrDens.Value * MultiplierPE;
            }   
        }
    }
}
