/*
 * Tracks the device's camera and body temperature indicators and opens a critical lightbox when
 * either reports Hot. A device router, reached through the trunk's hardware and device interfaces,
 * pushes CameraTemperature into TempIsGood and BodyTemperature into AlignmentIsGood. Two
 * WhenAnyValue subscriptions then raise the alarm with a message covering both indicators. A
 * missing hardware or device interface is logged and leaves the view model without updates, but a
 * missing error log throws.
 */
using System;
using System.Threading.Tasks;
using BeamPeekCommon.Routers;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.UserInput;
using Fenreria.TreePattern.Interfaces;
using BeamPeek.Interfaces.Hardware;
using BeamPeek.Interfaces.Common;
using ReactiveUI;

namespace BeamPeek.UI.ViewModels
{
	public class TempStatusesViewModel : ViewModelBase
	{
		#region Interface Definition

		TempIndicator _tempIsGood;
		public TempIndicator TempIsGood
		{
			get { return _tempIsGood; }
			private set
			{
				this.UpdateProperty(ref _tempIsGood, value);
			}
		}

		TempIndicator _alignmentIsGood;
		public TempIndicator AlignmentIsGood
		{
			get { return _alignmentIsGood; }
			private set
			{
				this.UpdateProperty(ref _alignmentIsGood, value);
			}
		}

		#endregion

		readonly IErrorLog _errLog;
		public TempStatusesViewModel(ICoreLogicTrunk trunk)
		{
			var myTrunk = trunk ?? throw new ArgumentNullException(nameof(trunk));

			// The error log is resolved first because every later failure is reported through it.
			_errLog = myTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog;
			if (_errLog == null) throw new InvalidOperationException
					("TempStatusesViewModel was unable to get the error log");

			var trunkWithHw = myTrunk.GetInterfaceX("HARDWARE_TRUNK") as ISupportGetInterfaceX;
			if (trunkWithHw == null)
			{
				_errLog.Log(ErrorID.ERROR, "No hardware trunk found in BeamPeek trunk");
				return;
			}

			var deviceTrunk = trunkWithHw.GetInterfaceX("DEVICE") as IBPDevice;
			if (deviceTrunk == null)
			{
				_errLog.Log(ErrorID.ERROR, "No device trunk found in the hardware trunk");
				return;
			}

			var deviceTrunkRouter = new DeviceRouter();
			deviceTrunkRouter.CameraTempChange += CameraTempChanged;
			deviceTrunkRouter.BodyTempChange += BodyTempChanged;

			// A failed registration is only logged; EventRefresh is still called afterwards.
			if (!deviceTrunk.AddCallback(deviceTrunkRouter))
			{
				_errLog.Log(ErrorID.ERROR, "TempStatusesViewModel failed "
					   + "to register for temperature change events");
			}

			deviceTrunk.EventRefresh(deviceTrunkRouter);

			#region CustomLightbox - Inform the user of dangerously high temps

			// WhenAnyValue also emits the current value on subscribe, so an indicator that is
			// already Hot at this point alarms at once. This subscription alarms only when the
			// body indicator is Hot; the camera state is read only to choose the message.
			this.WhenAnyValue(x => x.AlignmentIsGood)
				.Subscribe(x =>
				{
					bool cameraHot = TempIsGood == TempIndicator.Hot;
					bool bodyHot = AlignmentIsGood == TempIndicator.Hot;

					if (bodyHot)
					{
						HandleTempAlarm(cameraHot, bodyHot);
					}
				}).DisposeWith(this);


			// Counterpart of the body subscription: it alarms on a Hot camera indicator, so with
			// both Hot, each time either property is set to Hot opens a lightbox.
			this.WhenAnyValue(x => x.TempIsGood)
				.Subscribe(x =>
					{
						bool cameraHot = TempIsGood == TempIndicator.Hot;
						bool bodyHot = AlignmentIsGood == TempIndicator.Hot;
						if (cameraHot)
						{
							HandleTempAlarm(cameraHot, bodyHot);
						}
					}
				).DisposeWith(this);

			#endregion
		}


		/// <summary>
		/// Called only with at least one flag true, so !cameraHot implies the body alone. Example:
		/// (false, true) gives the body message, (true, false) the camera message, and (true, true)
		/// the combined one.
		/// </summary>
		private string GetMessage(bool cameraHot, bool bodyHot)
		{
			if (!cameraHot)
			{
				return "Body tempurature sensor exceeded safe limit!";
			}
			else if (!bodyHot)
			{
				return "Camera tempurature sensor exceeded safe limit!";
			}
			else
			{
				return "Body and camera temperature sensors exceeded safe limit!";
			}
		}


		private async void HandleTempAlarm( bool cameraHot, bool bodyHot )
		{
			await DisplayTempRangeLightBox("Danger Over Heated BeamPeek Device", GetMessage(cameraHot, bodyHot));
		}



		#region Temperature Monitoring

		/// <summary>
		/// The lightbox gets a single Close action and an empty second callback; the method returns
		/// true once the launch completes, however the lightbox was dismissed.
		/// </summary>
		private async Task<bool> DisplayTempRangeLightBox(string title, string msg)
		{
			await UserInputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(
				   lightbox =>
				   {
					   lightbox.SetContent(msg);
					   lightbox.Caption = title;
					   lightbox.AddAction(EvsaLix.UI.SPResource.Close, true, true);
				   }, lightbox =>
				   {
				   }, UserInputPriority.Critical).ConfigureAwait(false);
			return true;
		}

		private void BodyTempChanged(object sender)
		{
			IBPDevice device = sender as IBPDevice;

			if (device == null)
			{
				return;
			}

			// AlignmentIsGood receives the body temperature indicator, which is why the body alarm
			// watches that property.
			AlignmentIsGood = device.BodyTemperature;
		}

		private void CameraTempChanged(object sender)
		{
			IBPDevice device = sender as IBPDevice;

			if (device == null)
			{
				return;
			}

			TempIsGood = device.CameraTemperature;
		}

		#endregion
	}
}
