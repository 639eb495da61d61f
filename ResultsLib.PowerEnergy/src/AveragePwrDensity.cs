/*
 * Divides the dependent "powerEnergyTotal" value by the "crossSectionArea" value and publishes the
 * ratio as the hidden "avg_Density" result, which other calculations can request as a dependency.
 */
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.ResultEngine;

namespace ResultsLib.PowerEnergy
{
    [DisallowedApplications(ApplicationTypes.HPCamAnalyzer1xxx, ApplicationTypes.DynamicPhaseMeasurement, ApplicationTypes.LegacyHPCam)]
    public class AveragePwrDensity : Calculation
    {
        private Fenreria.Interfaces.ResultEngine.IResult _avgPwrDens;
        private Fenreria.Interfaces.ResultEngine.IResult _crossSectionalArea;
        private Fenreria.Interfaces.ResultEngine.IResult _tot;

        public AveragePwrDensity()
        {
            Name = "avg_Density";
            DefaultGroup = "powerEnergy";
            _avgPwrDens = AddResult(Name, ResultType.Double);
            _avgPwrDens.Hide();
        }

        public override void InitializeDependentResults()
        {
            _crossSectionalArea = GetDependentResult("crossSectionArea");
            _tot = GetDependentResult("powerEnergyTotal");
        }

        public override void Calculate()
        {
            // Both casts require non-null dependent values, because casting a null double? throws
            // InvalidOperationException. Example: total 5 over area 2 gives 2.5.
            var cs = (double)_crossSectionalArea.Value;
            var total = (double)_tot.Value;
            _avgPwrDens.Value = total / cs;
        }
    }
}
