/*
 * Republishes the Ellipticity_DoesNotForceOffAxis value as a unitless result named ellipticity in
 * the spatial group, copying it on each Calculate.
 */
namespace ResultsLib.Static
{
	using EvsaLix.Results;

	using Fenreria.Interfaces.ResultEngine;

	using Fenreria.ResultEngine;

	public class EllipticityForceOffAxis : Calculation
	{
		private readonly IResult _ellipticityForceOffAxis;

		private IResult _ellipticity;

		public EllipticityForceOffAxis()
		{
			this.DefaultGroup = "spatial";
			this.Name = "ellipticity";
			this._ellipticityForceOffAxis = this.AddResult("ellipticity", ResultType.Unitless);
		}

		public override void Calculate()
		{
			this._ellipticityForceOffAxis.Value = this._ellipticity.Value;
		}

		public override void InitializeDependentResults()
		{
			this._ellipticity = this.GetDependentResult("Ellipticity_DoesNotForceOffAxis");
			// ISO metadata is taken from the source only at binding time; Calculate copies the
			// value alone.
			this._ellipticityForceOffAxis.ISO = this._ellipticity.ISO;
			this._ellipticityForceOffAxis.ISOReference = this._ellipticity.ISOReference;
		}
	}
}
