/*
 * Republishes the Eccentricity_DoesNotForceOffAxis result as a unitless result named eccentricity
 * in the spatial group. It copies the value on each Calculate and hides the result when configured
 * for BeamGage.
 */
namespace ResultsLib.Static
{
	using EvsaLix.Application;
	using EvsaLix.Results;

	using Fenreria.Interfaces.ResultEngine;

	using Fenreria.ResultEngine;

	public class EccentricityForceOffAxis : Calculation, IApplicationConfigurable
	{
		private readonly IResult _eccentricityForcesOffAxis;

		private IResult _eccentricity;

		public EccentricityForceOffAxis()
		{
			this.DefaultGroup = "spatial";
			this.Name = "eccentricity";
			this._eccentricityForcesOffAxis = this.AddResult("eccentricity", ResultType.Unitless);
		}

		public override void InitializeDependentResults()
		{
			this._eccentricity = this.GetDependentResult("Eccentricity_DoesNotForceOffAxis");
			// ISO flags are copied once when sources are bound, so later changes on the source are
			// not mirrored.
			this._eccentricityForcesOffAxis.ISO = this._eccentricity.ISO;
			this._eccentricityForcesOffAxis.ISOReference = this._eccentricity.ISOReference;
		}

		public override void Calculate()
		{
			this._eccentricityForcesOffAxis.Value = this._eccentricity.Value;
		}

		public void Configure(ApplicationTypes application)
		{
			if (application == ApplicationTypes.BeamGage)
			{
				this._eccentricityForcesOffAxis.Hide();
			}
		}
	}
}
