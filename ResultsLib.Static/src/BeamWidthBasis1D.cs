/*
 * Publishes two hidden results, BeamWidth1DX and BeamWidth1DY, which Calculate copies from the
 * d4Sigma1D X and Y results. Settings follow the same sequence as the 2D basis calculation. The
 * first InitializeDependentResults call registers with the settings manager and returns. A later
 * settings change event then sets BeamWidthType, whose setter binds the sources. The type is read
 * and written under the BeamWidthBasis settings name, the same entry the 2D calculation uses, but
 * the bound pair does not vary with it. ValidDependentResults reports invalid when any dependent
 * result is dead.
 */
namespace ResultsLib.Static
{
	using System.Diagnostics;

	using EvsaLix.Configuration;
	using EvsaLix.Results;

	using Fenreria.Interfaces.Events;
	using Fenreria.Interfaces.ResultEngine;

	using Fenreria.Shared.Routers.ResultEngine;

	using Fenreria.ResultEngine;
	using Fenreria.TreePattern.Interfaces;

	public class BeamWidthBasis1D : Calculation1D, IProgrammableCalculation
	{
		private readonly IResult _beamWidthX;
		private readonly IResult _beamWidthY;

		private readonly object _calculateLock = new object();
		private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();

		private BeamWidthBasisType _beamWidthType = BeamWidthBasisType.D4Sigma;
		private IResult _dependentResultX;
		private IResult _dependentResultY;
		private IManageProgrammableSettings _settingsManager;

		public BeamWidthBasis1D()
		{
			this._beamWidthX = this.AddResult("BeamWidth1DX", ResultType.Spatial);
			this._beamWidthX.Hide();
			this._beamWidthY = this.AddResult("BeamWidth1DY", ResultType.Spatial);
			this._beamWidthY.Hide();

			this._settingsChangeRouter.BeamWidthBasisSettingsChange += this._settingsChangeRouter_BeamWidthBasisSettingsChange;
		}

		public BeamWidthBasisType BeamWidthType
		{
			get
			{
				return this._beamWidthType;
			}
			set
			{
				// Unlike the 2D setter, Unknown is stored as given; the early return again
				// requires bound sources, so the first settings event always binds.
				if (this._beamWidthType == value && this._dependentResultX != null)
				{
					return;
				}

				this._beamWidthType = value;

				this.InitializeDependentResults();
				this._upToDate = false;
			}
		}

		public void SetProgrammableSettings(IPersistentStateDictionary nodes)
		{
			bool recalculateSettings = false;

			if (nodes.ContainsKey(BeamWidthBasisSettings.BeamWidth.ToString()))
			{
				this.BeamWidthType = (BeamWidthBasisType)nodes[BeamWidthBasisSettings.BeamWidth.ToString()];
			}
			else
			{
				recalculateSettings = true;
				// Reassigning the current type forces the first binding when no key is stored.
				this.BeamWidthType = this._beamWidthType;
			}

			if (recalculateSettings)
			{
				// Detached during the write so a change event raised by AddSettings is not handled
				// here.
				this._settingsChangeRouter.BeamWidthBasisSettingsChange -= this._settingsChangeRouter_BeamWidthBasisSettingsChange;
				this._settingsManager.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(), this.GetProgrammableSettings());
				this._settingsChangeRouter.BeamWidthBasisSettingsChange += this._settingsChangeRouter_BeamWidthBasisSettingsChange;
			}
		}

		public IPersistentStateDictionary GetProgrammableSettings()
		{
			IPersistentStateDictionary settings = new PersistentStateDictionary();
			settings[BeamWidthBasisSettings.BeamWidth.ToString()] = this._beamWidthType;
			return settings;
		}

		public override void Calculate()
		{
			this._beamWidthX.Value = this._dependentResultX.Value;
			this._beamWidthY.Value = this._dependentResultY.Value;
		}

		public override void Dispose()
		{
			this._settingsManager.RemoveCallback(this._settingsChangeRouter);
			base.Dispose();
		}

		public override void InitializeDependentResults()
		{
			lock (this._calculateLock)
			{
				if (this._settingsManager == null)
				{
					// The manager must be found and must accept the router, or this throws;
					// otherwise binding waits for the refreshed settings.
					this._settingsManager = (IManageProgrammableSettings)this._engine.GetInterfaceX(ResultEngineInterfaces.ResultManager.ToString());
					if (this._settingsManager == null)
					{
						throw new System.InvalidOperationException(this.Name + " calculation is unable to find the result settings");
					}

					ISupportServerChange callback = this._settingsManager;
					if (!callback.AddCallback(this._settingsChangeRouter))
					{
						throw new System.InvalidOperationException(this.Name + " calculation failed to register for settings change events");
					}
					callback.EventRefresh(this._settingsChangeRouter);

					// Return here, since we will be back thru this function when settings are updated
					return;
				}

				// X and Y are always distinct results here, so each is released without identity
				// checks.
				if (this._dependentResultX != null)
				{
					this.ReleaseDependentResult(this._dependentResultX);
					this.ReleaseDependentResult(this._dependentResultY);
				}

				// The same pair is bound for every basis type; a type change only re-acquires them
				// and marks the outputs stale.
				this._dependentResultX = this.GetDependentResult("d4Sigma1D_XM_");
				this._dependentResultY = this.GetDependentResult("d4Sigma1D_Ym_");
			}
		}

		protected override bool ValidDependentResults()
		{
			// Valid unless some dependent result is dead; with no dependent results at all it
			// reports valid.
			foreach (IResult result in this._dependentResults.Values)
			{
				if (result.IsDead)
				{
					return false;
				}
			}

			return true;
		}

		private void _settingsChangeRouter_BeamWidthBasisSettingsChange(object sender)
		{
			Debug.Assert(sender != null);

			IManageProgrammableSettings sm = (IManageProgrammableSettings)sender;
			if (sm == null)
			{
				throw new System.InvalidOperationException("Expecting a ProgrammableSettingsManager here");
			}
			this.SetProgrammableSettings(sm.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString()));
		}
	}
}
