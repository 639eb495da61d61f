/*
 * Publishes three hidden results, BeamWidthX, BeamWidthY and BeamWidth, whose values Calculate
 * copies from source results chosen by a persisted beam width basis type. The first
 * InitializeDependentResults call does not bind anything. It looks up the settings manager,
 * registers the change router, asks for a refresh and returns. The code relies on a later settings
 * change event reaching the handler, which reads the stored settings and sets BeamWidthType. The
 * setter calls InitializeDependentResults again. Now that the manager is held, that call releases
 * any previous sources and binds the new trio. If the stored settings lack the basis key, the
 * current type is written back to the manager.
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

	public class BeamWidthBasis : Calculation, IProgrammableCalculation
	{
		/// <summary>
		/// Outputs for the overall, X and Y widths; each is hidden when created and filled only by
		/// Calculate.
		/// </summary>
		private readonly IResult _beamWidthD;
		private readonly IResult _beamWidthX;
		private readonly IResult _beamWidthY;

		/// <summary>
		/// Serializes InitializeDependentResults, which runs both directly from the BeamWidthType
		/// setter and, through it, from the settings change handler.
		/// </summary>
		private readonly object                         _calculateLock;
		/// <summary>
		/// Carries the manager's settings change events to the handler subscribed in the
		/// constructor; this same instance is registered with the manager and later removed in
		/// Dispose.
		/// </summary>
		private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter;

		private BeamWidthBasisType _beamWidthType;
		/// <summary>
		/// Sources bound for the current type; X being null means nothing is bound yet, which both
		/// the setter and InitializeDependentResults test.
		/// </summary>
		private IResult            _dependentResultD;
		private IResult            _dependentResultX;
		private IResult            _dependentResultY;
		/// <summary>
		/// Resolved by the first InitializeDependentResults call; it must be set before
		/// SetProgrammableSettings writes settings back or Dispose runs.
		/// </summary>
		private IManageProgrammableSettings _settingsManager;

		public BeamWidthBasis()
		{
			this._calculateLock       = new object();
			this._settingsChangeRouter = new ProgrammableCalculationChangeRouter();

			this._beamWidthType       = BeamWidthBasisType.D4Sigma;
			this.Name           = ProgrammableCalculationNames.BeamWidthBasis.ToString();
			this._beamWidthX    = this.AddResult("BeamWidthX", ResultType.Spatial);
			this._beamWidthX.Hide();
			this._beamWidthY    = this.AddResult("BeamWidthY", ResultType.Spatial);
			this._beamWidthY.Hide();
			this._beamWidthD    = this.AddResult("BeamWidth", ResultType.Spatial);
			this._beamWidthD.Hide();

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
				// Unknown is treated as D4Sigma, so a stored Unknown binds the same sources as the
				// default.
				if (value == BeamWidthBasisType.Unknown)
				{
					value = BeamWidthBasisType.D4Sigma;
				}
				// Skips rebinding only when the type is unchanged and sources are already bound;
				// on the first settings event X is still null, so even the default D4Sigma gets
				// bound.
				if (this._beamWidthType == value && this._dependentResultX != null)
				{
					return;
				}

				this._beamWidthType = value;

				this.InitializeDependentResults();
				// Cleared after rebinding, since the outputs still hold values read from the
				// previous sources.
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
				// With no stored key, reassigning the current type still triggers the first
				// binding, because the setter's early return needs X to be non-null.
				this.BeamWidthType = this._beamWidthType;
			}

			if (!recalculateSettings)
			{
				return;
			}

			// The handler is detached while the current type is written to the manager, so any
			// change event raised by AddSettings does not run SetProgrammableSettings again
			// mid-write.
			this._settingsChangeRouter.BeamWidthBasisSettingsChange -= this._settingsChangeRouter_BeamWidthBasisSettingsChange;
			this._settingsManager.AddSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString(), this.GetProgrammableSettings());
			this._settingsChangeRouter.BeamWidthBasisSettingsChange += this._settingsChangeRouter_BeamWidthBasisSettingsChange;

		}

		public IPersistentStateDictionary GetProgrammableSettings()
		{
			IPersistentStateDictionary settings = new PersistentStateDictionary();
			settings[BeamWidthBasisSettings.BeamWidth.ToString()] = this._beamWidthType;
			return settings;
		}

		public override void Calculate()
		{
			// In SmallestAperture mode all three sources are one result, so the three outputs get
			// the same value.
			this._beamWidthX.Value = this._dependentResultX.Value;
			this._beamWidthY.Value = this._dependentResultY.Value;
			this._beamWidthD.Value = this._dependentResultD.Value;
		}

		public override void Dispose()
		{
			// Unregisters the router so the manager stops delivering change events to this
			// instance.
			this._settingsManager.RemoveCallback(this._settingsChangeRouter);
			base.Dispose();
		}

		public override void InitializeDependentResults()
		{
			lock (this._calculateLock)
			{
				// First call: resolve the manager through the engine's ResultManager interface,
				// register the router and request a refresh instead of binding.
				if (this._settingsManager == null)
				{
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

				// Previous sources are released before rebinding; the identity checks avoid
				// releasing the single shared SmallestAperture result more than once.
				if (this._dependentResultX != null)
				{
					this.ReleaseDependentResult(this._dependentResultX);
					if (this._dependentResultY != this._dependentResultX)
					{
						this.ReleaseDependentResult(this._dependentResultY);
					}
					if (this._dependentResultD != this._dependentResultX && this._dependentResultD != this._dependentResultY)
					{
						this.ReleaseDependentResult(this._dependentResultD);
					}
				}

				BeamWidthBasisType beamWidthType = this._beamWidthType;
				// Each type maps to an X, Y and overall source; values not listed fall back to the
				// d4Sigma trio, exactly as D4Sigma does.
				switch (beamWidthType)
				{
					case BeamWidthBasisType.D4Sigma:
						this._dependentResultX    = this.GetDependentResult("d4Sigma_XM_");
						this._dependentResultY    = this.GetDependentResult("d4Sigma_Ym_");
						this._dependentResultD    = this.GetDependentResult("d4Sigma");
						break;
					case BeamWidthBasisType.SmallestSlit:
						this._dependentResultX    = this.GetDependentResult("smallestSlit954_XM_");
						this._dependentResultY    = this.GetDependentResult("smallestSlit954_Ym_");
						this._dependentResultD    = this.GetDependentResult("smallestAperture865");
						break;
					case BeamWidthBasisType.KnifeEdge1090:
						this._dependentResultX    = this.GetDependentResult("knifeEdge1090_XM_");
						this._dependentResultY    = this.GetDependentResult("knifeEdge1090_Ym_");
						this._dependentResultD    = this.GetDependentResult("knifeEdge1090");
						break;
					case BeamWidthBasisType.KnifeEdge1684:
						this._dependentResultX    = this.GetDependentResult("knifeEdge1684_XM_");
						this._dependentResultY    = this.GetDependentResult("knifeEdge1684_Ym_");
						this._dependentResultD    = this.GetDependentResult("knifeEdge1684");
						break;
					case BeamWidthBasisType.KnifeEdgeProgrammable:
						this._dependentResultX    = this.GetDependentResult("knifeEdgeProg_XM_");
						this._dependentResultY    = this.GetDependentResult("knifeEdgeProg_Ym_");
						this._dependentResultD    = this.GetDependentResult("knifeEdgeProg");
						break;
					case BeamWidthBasisType.Percent:
						this._dependentResultX    = this.GetDependentResult("percentOfTotal_XM_");
						this._dependentResultY    = this.GetDependentResult("percentOfTotal_Ym_");
						this._dependentResultD    = this.GetDependentResult("percentOfTotal");
						break;
					case BeamWidthBasisType.PercentOfPeak:
						this._dependentResultX    = this.GetDependentResult("percentOfPeak_XM_");
						this._dependentResultY    = this.GetDependentResult("percentOfPeak_Ym_");
						this._dependentResultD    = this.GetDependentResult("percentOfPeak");
						break;
					case BeamWidthBasisType.MovingSlit:
						this._dependentResultX    = this.GetDependentResult("movingSlit_XM_");
						this._dependentResultY    = this.GetDependentResult("movingSlit_Ym_");
						this._dependentResultD    = this.GetDependentResult("movingSlit");
						break;
					case BeamWidthBasisType.SmallestAperture:
						this._dependentResultX    = this._dependentResultY = this._dependentResultD = this.GetDependentResult("smallestAperatureProg");
						break;
					default:
						this._dependentResultX    = this.GetDependentResult("d4Sigma_XM_");
						this._dependentResultY    = this.GetDependentResult("d4Sigma_Ym_");
						this._dependentResultD    = this.GetDependentResult("d4Sigma");
						break;
				}
			}
		}

		private void _settingsChangeRouter_BeamWidthBasisSettingsChange(object sender)
		{
			Debug.Assert(sender != null);

			// The sender is taken to be the settings manager; its stored settings under this
			// calculation's name drive SetProgrammableSettings.
			IManageProgrammableSettings sm = (IManageProgrammableSettings)sender;
			if (sm == null)
			{
				throw new System.InvalidOperationException("Expecting a ProgrammableSettingsManager here");
			}
			this.SetProgrammableSettings(sm.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString()));
		}
	}
}
