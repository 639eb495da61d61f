/*
 * Holds the editable Z location for the Z location step, warns when it falls below the damage
 * calculator's Z limit, and submits it to the run manager. The Z generator's recommendation seeds
 * both the suggested and current values at construction. It does so again each time the run
 * manager reports the ZLocation sequence state.
 */
using System;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeek.UI.Properties;
using BeamPeekCommon.Routers;
using EvsaLix.Extensions;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System.Reactive;
using System.Threading.Tasks;
using BeamPeek.Interfaces.Hardware;
using EvsaLix.UI.UserInput;

namespace BeamPeek.UI.ViewModels
{
	public class ZLocationStepViewModel : StepViewModel
	{
		#region Interface
		private double _zLocation;
		private double _suggestedZLocation;
		private string _damageWarning;
		private bool _damageVisible;
		private readonly IBeamPeekRunManager _runManager;
        private readonly IZGenerator _zGenerator;
        private IDamageCalculator _damageCalculator;

        public double ZLocation
		{
			get { return _zLocation; }
			set
			{
				this.UpdateProperty(ref _zLocation, value);
				// Only a value strictly below the limit warns. Example: ZLimit 12.5 and value 10.0
				// give a warning quoting 10.000 mm and 12.500 mm, while 12.5 itself clears the
				// warning. The limit is read on every set, so it follows the calculator's current
				// value.
				double lim = _damageCalculator.ZLimit;
				if (lim > value)
				{
					DamageWarning = $"Warning! Instant burn damage may occur at" +
						            $" {value:F3} mm. Minimum Z Location approx." +
						            $" {_damageCalculator.ZLimit:F3} mm.";
				}
				else
				{
					DamageWarning = "";
				}
			}
		}
		public double SuggestedZLocation
		{
			get { return _suggestedZLocation; }
			set { this.UpdateProperty(ref _suggestedZLocation, value); }
		}
		public string DamageWarning
		{
			get { return _damageWarning; }
			set
			{
				this.UpdateProperty(ref _damageWarning, value);
				// DamageVisible follows the text: any non-empty warning shows it, and the empty
				// string hides it.
				DamageVisible = value != "";
			}
		}
		public bool DamageVisible
		{
			get { return _damageVisible; }
			set { this.UpdateProperty(ref _damageVisible, value); }
		}

	    public ReactiveCommand<Unit, Unit> AcceptZLocationCommand { get; private set; }
	    #endregion


		public ZLocationStepViewModel(IBeamPeekRunManager runManager, IZGenerator zGenerator,
            IDamageCalculator damageCalculator)
		{
			Name = Resources.ZLocation.ExpandResource();
			_runManager = runManager ??
				throw new InvalidOperationException("ZLocationStepViewModel failed to get IBeamPeekRunManager");

		    _zGenerator = zGenerator ??
		                  throw new InvalidOperationException("ZLocationStepViewModel failed to get IZGenerator");

			_damageCalculator = damageCalculator ??
			                    throw new InvalidOperationException("ZLocationStepViewModel failed to get IDamageCalculator");

		    SuggestedZLocation = _zGenerator.ZRecomendation;
			// Must come after the damage calculator assignment, because this setter reads ZLimit
			// and so computes the initial warning.
			ZLocation = _zGenerator.ZRecomendation;

			AcceptZLocationCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				await AcceptZLocation().ConfigureAwait(false);
			}).DisposeWith(this);

			var router = new BeamPeekRunManagerRouter();
			_runManager.AddCallback(router);
			router.RunSequenceStateChange += Router_RunSequenceStateChange;
		}

		private void Router_RunSequenceStateChange(object sender)
        {
            var _runManager = sender as IBeamPeekRunManager;
            if (_runManager == null)
            {
                throw new InvalidOperationException($"Expected this event form the {typeof(IBeamPeekRunManager)}");
            }
            // Entering ZLocation overwrites any value entered earlier with the generator's
            // recommendation, which also recomputes the damage warning; other states leave both
            // values unchanged. A wrong sender throws.
            if (_runManager.SequenceState == RunSequenceState.ZLocation)
			{
				ZLocation = _zGenerator.ZRecomendation;
                SuggestedZLocation = _zGenerator.ZRecomendation;
			}
		}

		private async Task AcceptZLocation()
        {
			// ZLocation is read inside the task, so the value submitted is the one current when
			// the thread-pool task runs.
			await Task.Run(() => _runManager.AcceptPosition(ZLocation)).ConfigureAwait(false);
		}
	}
}
