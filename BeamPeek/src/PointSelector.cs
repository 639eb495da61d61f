/*
 * Selects the caustic data at the Z location nearest the beam waist result. The constructor throws
 * if the trunk, result engine, run manager, save/load service or caustic data manager is missing.
 * It then subscribes through routers, so that a finished run, or a successful load with loaded
 * info, calls SelectPoint. SelectPoint reads the current waist value and scans the data manager's
 * Z locations.
 */
namespace BeamPeek
{
	using System;
	using BeamPeek.Interfaces.BeamPeek;
	using BeamPeekCommon.Routers;
	using BeamPeek.Interfaces.Common.Routers;
	using BeamPeek.Interfaces.ResultEngine;
	using Fenreria.Interfaces.ResultEngine;
	using Fenreria.TreePattern.Interfaces;

	public class PointSelector
	{
		private ISupportGetInterfaceX _bpTrunk;
		private ICausticDataManager _dataManager;
		private IResult _waistResult;
		public PointSelector(ISupportGetInterfaceX bpTrunk)
		{
			if (bpTrunk == null)
			{
				throw new InvalidOperationException("PointSelector can't locate BeamPeekTrunk");
			}

			_bpTrunk = bpTrunk;

			ISupportGetInterfaceX resultEngine = _bpTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX;

			if (resultEngine == null)
			{
				throw new InvalidOperationException("PointSelector can't locate ResultEngine");
			}

			IBeamPeekRunManager rm = resultEngine.GetInterfaceX("RUN_MANAGER") as IBeamPeekRunManager ?? throw new InvalidOperationException("resultEngine failed to get IBeamPeekRunManager");

			BeamPeekRunManagerRouter router = new BeamPeekRunManagerRouter();

			router.RunStatusChange += RunStatusChanged;
			if (!rm.AddCallback(router))
			{
				throw new InvalidOperationException("Couldn't add callback to IRunManagerChange");
			}

			IBeamPeekSaveLoad saveLoad = bpTrunk.GetInterfaceX("SAVE_LOAD") as IBeamPeekSaveLoad;

			if (saveLoad == null)
			{
				throw new InvalidOperationException("PointSelector failed to get IBeamPeekSaveLoad");
			}

			SaveLoadRouter saveLoadRouter = new SaveLoadRouter();
			saveLoadRouter.SaveLoadStatusChange += LoadSaveStatusChanged;
			if (!saveLoad.AddCallback(saveLoadRouter))
			{
				throw new InvalidOperationException("PointSelector can't add callback to IBeamPeekSaveLoad");
			}

			_dataManager = resultEngine.GetInterfaceX("CAUSTIC_DATA_MANAGER") as ICausticDataManager;
			if (_dataManager == null)
			{
				throw new InvalidOperationException("resultEngine failed to get ICausticDataManager");
			}

			// Looked up once here; SelectPoint reads its Value each time an event arrives.
			_waistResult = resultEngine.GetInterfaceX($"{ResultEngineInterfaces.Results}.z02") as IResult;
		}

		/// <summary>
		/// Throws if the router passes a sender other than the run manager; only the Finished
		/// status leads to a selection.
		/// </summary>
		private void RunStatusChanged(object sender)
		{
			if (!(sender is IBeamPeekRunManager))
			{
				throw new InvalidOperationException("Incorrect object fired run manager event");
			}

			if (((IBeamPeekRunManager)sender).Status == RunStatus.Finished)
			{
				SelectPoint();
			}
		}

		private void LoadSaveStatusChanged(object sender)
		{
			if (!(sender is IBeamPeekSaveLoad))
			{
				throw new InvalidOperationException("Incorrect object fired LoadBPInfoChange event");
			}

			// Selection runs only after a successful load that actually produced BP info.
			if (((IBeamPeekSaveLoad)sender).Status == BPSaveLoadStatus.LoadingSucceeded)
			{
				if (((IBeamPeekSaveLoad)sender).LoadedBPInfo != null)
				{
					SelectPoint();
				}
			}
		}

		/// <summary>
		/// Example: Z locations 1.0, 2.5 and 4.0 with a waist of 2.2 give differences 1.2, 0.3 and
		/// 1.8, so 2.5 is selected. The strict less-than keeps the earlier location on a tie. If
		/// there are no Z locations, chosenZ stays null and nothing is selected.
		/// </summary>
		private void SelectPoint()
		{
			if (_waistResult.Value != null)
			{
				double? chosenZ = null;
				double min = Double.MaxValue;
				double waist = (double)(_waistResult.Value);
				foreach (double z in _dataManager.ZLocations)
				{
					double diff = Math.Abs(z - waist);
					if (diff < min)
					{
						chosenZ = z;
						min = diff;
					}
				}
				if (chosenZ != null)
				{
					_dataManager.SelectCausticData((double)chosenZ);
				}

			}
		}
	}
}
