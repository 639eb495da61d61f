/*
 * Decides whether shutdown may proceed and then disconnects the BeamPeek connector.
 * ShouldCancelShutdown persists settings, then prompts only for an interactive, non-restart
 * shutdown with unsaved data. The lightbox offers save, discard or cancel, or only discard or
 * cancel while a run is active and cannot finish. Saving finishes any running run and then calls
 * the inherited Save.
 */
using System;
using System.Threading.Tasks;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeek.UI.Properties;
using BeamPeek.UI.ViewModels;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace BeamPeek.UI.Composition
{
	public class BeamPeekShutDownHandler: BeamPeekDataPersistenceViewModel, IShutdownHandler
	{
		private IBeamPeekConnector _beamPeekConnector;
		private readonly IAppSettings _settings;
		private readonly IBeamPeekSaveLoad _bpsaveLoad;
		private readonly EvsaLix.UI.UserInput.IDialogHost _dialogHost;
		private readonly IBeamPeekRunManager _runManager;

		public BeamPeekShutDownHandler(IBeamPeekConnector beamPeekConnector, IBeamPeekSaveLoad bpsaveLoad, IBeamPeekRunManager runManager, EvsaLix.UI.UserInput.IDialogHost dialogHost, IFileTracker tracker, IFileOperationHandler fileOperationHandler, IStateBroadcaster stateBroadcaster, IAppSettings settings)
			: base(bpsaveLoad, tracker, fileOperationHandler, stateBroadcaster, runManager)
		{
			_beamPeekConnector = beamPeekConnector ?? throw new ArgumentNullException(nameof(beamPeekConnector));
			_dialogHost = dialogHost ?? throw new ArgumentNullException(nameof(dialogHost));
			_bpsaveLoad = bpsaveLoad ?? throw new ArgumentNullException(nameof(bpsaveLoad));
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_runManager = runManager ?? throw new InvalidOperationException($@"{nameof(BeamPeekShutDownHandler)} failed to get IBeamPeekRunManager");
		}

		public async Task HandleShutdown(ShutdownNotification notification)
		{
			// The disconnect runs on a pool thread so the caller's thread is not blocked while it
			// completes.
			await Task.Run(() => _beamPeekConnector.Disconnect()).ConfigureAwait(false);
		}

		public async Task<bool> ShouldCancelShutdown(ShutdownNotification request)
		{
			// Settings are persisted before any check, so they are saved whether or not shutdown
			// is later cancelled.
			_settings.Persist();

			if (request.Arguments.IsAutomated || request.Cause == ShutdownCause.Restart || !_bpsaveLoad.HasUnsavedData)
				return false;

			bool save = false;
			bool cancel = false;


			// A run that cannot yet be finished cannot be saved, so this lightbox offers no save;
			// dismissing either lightbox counts as cancel.
			if ((_runManager.Status == RunStatus.Running) && (!_runManager.FinishAvailable))
			{
				await _dialogHost.LightboxLauncher.LaunchActionLightbox((lightbox) =>
				{
					lightbox.SetContent(Resources.RunInProgressMsg);
					lightbox.Caption = Resources.RunInProgressCaption;
					lightbox.AddAction(Resources.Discard, (lb) => { save = false; });
					lightbox.AddAction(SPResource.Cancel, (lb) => { cancel = true; }, false, true);

				}, (lightbox) => { if (lightbox.IsDismissed) { cancel = true; } }, UserInputPriority.High).ConfigureAwait(false);

			}
			else
			{
				await _dialogHost.LightboxLauncher.LaunchActionLightbox((lightbox) =>
				{
					lightbox.SetContent(Resources.UnsavedRunDataBody);
					lightbox.Caption = Resources.UnsavedRunData;
					lightbox.AddAction(Resources.SaveRunMsg, (lb) => { save = true; });
					lightbox.AddAction(Resources.Discard, (lb) => { save = false; });
					lightbox.AddAction(SPResource.Cancel, (lb) => { cancel = true; }, false, true);
				}, (lightbox) => { if (lightbox.IsDismissed) { cancel = true; } }, UserInputPriority.High).ConfigureAwait(false);
			}

			// Cancel takes precedence over any save choice.
			if (cancel)
			{
				return true;
			}

			if (!save)
			{
				return false;
			}

			// Only the second lightbox can set save, so a running run reaching here always has
			// FinishAvailable true and is finished before saving.
			if (_runManager.Status == RunStatus.Running)
			{
				await Task.Run(() => _runManager.FinishRun()).ConfigureAwait(false);
			}


			var request1 = new FileRequest(null);
			var response = await Save(request1);
			// Shutdown is cancelled if unsaved data remains after the save attempt.
			return _bpsaveLoad.HasUnsavedData;
		}
	}
}
