namespace BeamPeek
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using BeamPeek.Interfaces.BeamPeek;
	using BeamPeek.Interfaces.Common;
	using BeamPeek.Interfaces.Hardware;
	using BeamPeek.Interfaces.ResultEngine;
	using EvsaLix.Configuration;
	using EvsaLix.Results;
	using BeamPeekCommon.Routers;
	using Fenreria.Interfaces.DataSource;
	using Fenreria.Interfaces.PowerMeter;
	using Fenreria.Shared;
	using Fenreria.TreePattern.Interfaces;

	/// <summary>
	/// Class WavelengthConfig handles wavelength changing from BP Parameters and readbacks
	/// </summary>
	public class WavelengthConfig : IWavelengthConfig, ISupportServerChange, IPersistent
	{
		/// <summary>
		/// The BeamPeekDevice
		/// </summary>
		private readonly IBPDevice _device = null;

		/// <summary>
		/// The blooming correction enabler interface
		/// </summary>
		private readonly IBloomingCorrectionEnabler _bcEnabler = null;

		/// <summary>
		/// The BP Connector interface
		/// </summary>
		private readonly IBeamPeekConnector _bpConnector = null;

		/// <summary>
		/// A cached reference to a calculation settings container to host 'calculation' settings changes.
		/// </summary>
		private readonly ICalculationSettingsContainer _settingsContainer = null;

		/// <summary>
		/// A cached reference to the IBeamPeekRunManager
		/// </summary>
		private readonly IBeamPeekRunManager _runManager = null;

		/// <summary>
		/// The source trunk to help locate interfaces specific to the data source.
		/// </summary>
		private readonly ISupportGetInterfaceX _dsTrunk;

		/// <summary>
		/// An error log reference
		/// </summary>
		private readonly IErrorLog _errLog = null;

		/// <summary>
		/// A flag indicating if the configuration is available
		/// </summary>
		private bool _configurationAvailable = false;

		/// <summary>
		/// Callback collection holder
		/// </summary>
		private readonly ServerChangeCollection<IWavelengthConfigChange> _callbacks = new ServerChangeCollection<IWavelengthConfigChange>(@"C:\agent\_work\29\s\BeamPeek\Source\BeamPeek\WavelengthConfig.cs");

		/// <summary>
		/// The standard wavelengths available on the power meter
		/// </summary>
		private readonly List<int> _pmWavelengths = new List<int>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bpTrunk">The BeamPeek trunk to pull interfaces from</param>
		public WavelengthConfig(ISupportGetInterfaceX bpTrunk)
		{
			if (bpTrunk == null)
			{
				throw new ArgumentNullException("bpTrunk");
			}

			_errLog = bpTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog;

			if (_errLog == null)
			{
				throw new InvalidOperationException("WavelengthConfig cannot locate IErrorLog");
			}

			ISupportGetInterfaceX hardwareTrunk =
				bpTrunk.GetInterfaceX("HARDWARE_TRUNK") as ISupportGetInterfaceX;
			if (hardwareTrunk == null)
			{
				throw new InvalidOperationException("WavelengthConfig cannot locate HARDWARE_TRUNK");
			}

			_dsTrunk =
				bpTrunk.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX;
			if (_dsTrunk == null)
			{
				throw new InvalidOperationException("WavelengthConfig cannot locate DATASOURCE_TRUNK");
			}

			_device = hardwareTrunk.GetInterfaceX("DEVICE") as IBPDevice;
			if (_device == null)
			{
				throw new InvalidOperationException("WavelengthConfig cannot locate DEVICE");
			}

			_bcEnabler = _dsTrunk.GetInterfaceX("BLOOMING_ENABLER") as IBloomingCorrectionEnabler;
			if (_bcEnabler == null)
			{
				throw new InvalidOperationException("WavelengthConfig cannot locate BLOOMING_ENABLER");
			}

			_bpConnector =
				_dsTrunk.GetInterfaceX("CONNECTOR") as IBeamPeekConnector;
			if (_bpConnector == null)
			{
				throw new InvalidOperationException("WavelengthConfig cannot locate CONNECTOR");
			}

			ISupportGetInterfaceX resultEngine = bpTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX;
			if (resultEngine == null)
			{
				throw new InvalidOperationException("WavelengthConfig can't locate result engine");
			}

			_settingsContainer = resultEngine.GetInterfaceX("RESULT_SETTINGS_CONTAINER") as ICalculationSettingsContainer;
			if (_settingsContainer == null)
			{
				throw new InvalidOperationException("WavelengthConfig can't locate ICalculationSettingsContainer");
			}

			ConnectedDeviceChangeRouter connectedDeviceChangeRouter = new ConnectedDeviceChangeRouter();
			connectedDeviceChangeRouter.ConnectedDeviceChanged += OnConnectedDeviceChange;
			if (!((_bpConnector as ISupportServerChange).AddCallback(connectedDeviceChangeRouter)))
			{
				throw new InvalidOperationException("WavelengthConfig unable to add callback to IBeamPeekConnector");
			}

			BeamPeekRunManagerRouter router = new BeamPeekRunManagerRouter();
			router.RunStatusChange += RunStatusChanged;
			_runManager = resultEngine.GetInterfaceX("RUN_MANAGER") as IBeamPeekRunManager;
			if (_runManager == null)
			{
				throw new InvalidOperationException("WavelengthConfig can't locate IBeamPeekRunManager");
			}
			if (!(((ISupportServerChange)_runManager).AddCallback(router)))
			{
				throw new InvalidOperationException("Couldn't add callback to BeamPeekRunManagerRouter");
			}

			// trigger an initial must update
			(_bpConnector as ISupportServerChange)?.EventRefresh(connectedDeviceChangeRouter);

			// quick check to see if the wavelength has been initialized
			if(!_settingsContainer.TryGetSettingValue(Fenreria.Shared.ReservedProgrammableSettings.WAVELENGTH, out double someWl))
			{
				// if not, initialize it to a reasonable value
				_settingsContainer.ChangeSettingValue(Fenreria.Shared.ReservedProgrammableSettings.WAVELENGTH, 420d);
			}

			// Subscribing after the default is written means seeding 420 does not raise
			// WavelengthChanged.
			_settingsContainer.SettingChanged += (s, e) =>
			{
				// we listen directly to our settings changed event from the container,
				// because there are potentially other sources of wavelength needing to reflect the change.
				if(e.Key == (CalculationSettingKey)Fenreria.Shared.ReservedProgrammableSettings.WAVELENGTH)
					_callbacks.CallAll(f => f.WavelengthChanged(this));
			};
		}

		/// <summary>
		/// Property to get/determine if the configuration is available (are we able to read and write)
		/// </summary>
		public bool ConfigurationIsAvailable
		{
			get => _configurationAvailable;
			private set
			{
				if (_configurationAvailable == value)
				{
					return;
				}

				_configurationAvailable = value;

				_callbacks.CallAll(f => f.ConfigurationAvailableChanged(this));
			}
		}

		/// <summary>
		/// Property which returns/sets the wavelength
		/// </summary>
		public int Wavelength
		{
			get
			{
				if (!_settingsContainer.TryGetSettingValue(Fenreria.Shared.ReservedProgrammableSettings.WAVELENGTH, out double result))
				{
					// Following historical system behavior, a generic wavelength of 420 will be populated in the event the key is missing.
					// This will account for situations were various services are consumed in advance, and at some point the wavelength key
					// recieves a valid number that will ripple through to the services.
					return 420;
				}

				return (int)result;
			}
			set
			{
				// Writes are ignored while no device is connected or a run is in progress, so
				// neither hardware nor settings change then.
				if (!ConfigurationIsAvailable)
				{
					return;
				}

				if (!IsValidWL(value))
				{
					_errLog.Log(ErrorID.WavelengthOutOfRange, "Wavelength outside of range");

					// Out-of-range values are coerced rather than rejected, for example 300
					// becomes 420 and 1200 becomes 1100.
					if (value < 420)
					{
						value = 420;
					}
					else if (value > 1100)
					{
						value = 1100;
					}
					else if ((value > 720) && (value < 1000))
					{
						// The gap between 720 and 1000 snaps to the nearer edge, for example 800
						// becomes 720 and 900 becomes 1000; a tie at 860 goes to 1000.
						value = (value - 720 < 1000 - value) ? 720 : 1000;
					}
				}

				if (_bpConnector.ConnectedDevice != null)
				{
					_device.Wavelength = string.Format("{0}", value);
					// The power meter receives the nearest of its standard wavelengths rather than
					// the exact value, for example 700 may become 633.
					IPowerMeterConfig pmConfig = PowerMeterConfig;
					if (pmConfig != null)
					{
						pmConfig.WaveLength = string.Format("{0}", PMWLAlgorithm(value));
					}
					_bcEnabler.WaveLength = value;
					// Blooming correction is enabled only if it reports being available at the
					// wavelength just set.
					_bcEnabler.Enabled = _bcEnabler.CorrectionIsAvailable;
				}

				// The settings container is updated last, and its SettingChanged handler raises
				// WavelengthChanged for listeners.
				_settingsContainer.ChangeSettingValue<double>(Fenreria.Shared.ReservedProgrammableSettings.WAVELENGTH, value);
			}
		}

		/// <summary>
		/// Method used to create lists with available std wavelengths and
		/// above 1000nm wavelengths as integers
		/// </summary>
		private void PMListsSetup()
		{
			_pmWavelengths.Clear();

			IPowerMeterConfig pmConfig = PowerMeterConfig;
			if (pmConfig == null)
			{
				return;
			}

			foreach (string wlCond in pmConfig.AvailableWaveLengths)
			{
				// Entries ending in 'P' are excluded, and entries that do not parse as integers
				// are skipped.
				if (wlCond[wlCond.Length - 1] != 'P')
				{
					if (int.TryParse(wlCond, out int wlInt))
					{
						_pmWavelengths.Add(wlInt);
					}
				}
			}

			// Sorting is required because PMWLAlgorithm assumes ascending order to find
			// neighbours.
			_pmWavelengths.Sort();
		}


		/// <summary>
		/// Algorithm to determine the PM configuration wavelength via find nearest neighbor
		/// algorithm 
		/// </summary>
		/// <param name="wl">Integer based wavelength</param>
		/// <returns>Nearest neighbor integer wavelength</returns>
		private int PMWLAlgorithm(int wl)
		{
			// Values at or below the smallest standard wavelength, or a single-entry list, map to
			// the first entry.
			if (_pmWavelengths.Count == 1 || wl <= _pmWavelengths[0])
			{
				return _pmWavelengths[0];
			}

			int mid;

			for (int idx = 0; idx < _pmWavelengths.Count - 1; idx++)
			{
				// The midpoint uses integer division, for example between 633 and 1064 the mid is
				// 633 + 215 = 848, so 848 maps to 633 and 849 maps to 1064.
				mid = _pmWavelengths[idx] + ((_pmWavelengths[idx + 1] - _pmWavelengths[idx]) / 2);

				if (wl <= mid)
				{
					return _pmWavelengths[idx];
				}
				else
				{
					if (wl > mid && wl <= _pmWavelengths[idx + 1])
					{
						return _pmWavelengths[idx + 1];
					}
				}
			}

			// Values above the largest standard wavelength map to the last entry.
			return _pmWavelengths[_pmWavelengths.Count - 1];
		}

		/// <summary>
		/// Run manager change event method, the device open listener will not report when
		/// BP LV runs. This will ensure configuration is updated when LV runs
		/// </summary>
		/// <param name="sender">IBeamPeekRunManager as the sender</param>
		private void RunStatusChanged(object sender)
		{
			if (!(sender is IBeamPeekRunManager))
			{
				throw new InvalidOperationException(string.Format("Sender is not a the correct type and should be {0}", typeof(IBeamPeekRunManager)));
			}

			// A change in run state can block or allow writes, so availability is recomputed on
			// every run status change.
			UpdateConfigurationAvailable();
		}

		/// <summary>
		/// Callback method from a device selection change. This will trigger the back-end drivers
		/// to be updated with the correct wavelengths
		/// </summary>
		/// <param name="sender">The sender, should be of type IBeamPeekConnector</param>
		private void OnConnectedDeviceChange(object sender)
		{
			if (!(sender is IBeamPeekConnector))
			{
				throw new InvalidOperationException(string.Format("Sender is not a the correct type and should be {0}", typeof(IBeamPeekConnector)));
			}

			UpdateConfigurationAvailable();

			if (!ConfigurationIsAvailable)
			{
				// Disable Blooming Correction if BP is disconnected
				// from Manager. Needs to be modified if used in other
				// applications as well.
				_bcEnabler.Enabled = false;
				// Blooming correction is switched off whenever configuration becomes unavailable,
				// including when a run starts.
				return;
			}

			// The power meter list is rebuilt for each device change, because the selected meter
			// can differ.
			PMListsSetup();

			string currentDeviceWlString = _device.Wavelength;
			// A failed parse leaves 0, which is invalid, so the device falls back to the smallest
			// power meter wavelength when one is available.
			Int32.TryParse(currentDeviceWlString, out int currentDeviceWlInt);
			bool result = IsValidWL(currentDeviceWlInt);

			if (result == false && _pmWavelengths.Count > 0)
			{
				currentDeviceWlInt = _pmWavelengths[0];
			}

			// Assigning through the setter pushes the value to the device, power meter, blooming
			// correction and settings, clamping it if needed.
			Wavelength = currentDeviceWlInt;
		}

		private void UpdateConfigurationAvailable()
		{
			// Configuration is available only while a device is connected and no run is active.
			ConfigurationIsAvailable = _bpConnector.ConnectedDevice != null && _runManager.Status != RunStatus.Busy;
		}

		private static bool IsValidWL(int wl)
		{
			return (wl >= 420 && wl <= 720) || (wl >= 1000 && wl <= 1100);
		}

		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as IWavelengthConfigChange);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as IWavelengthConfigChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			if (callback is IWavelengthConfigChange callbackEvent)
			{
				callbackEvent.WavelengthChanged(this);
				// A refresh sends both events, so a new listener receives the full current state.
				callbackEvent.ConfigurationAvailableChanged(this);
			}
		}

		private ISupportGetInterfaceX PowerMeterTrunk
		{
			get
			{
				ISourceSelectConnect sourceSelectConnect = _dsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISourceSelectConnect
					?? throw new InvalidOperationException("WavelengthConfig cannot locate SOURCE_SELECT_CONNECT");

				return ((ISupportGetInterfaceX)sourceSelectConnect.RawDataSourceTrunk)?.GetInterfaceX("POWERMETER_TRUNK") as ISupportGetInterfaceX;
			}
		}

		private IPowerMeterSelectConnect PowerMeterConnector
		{
			get => PowerMeterTrunk?.GetInterfaceX("POWERMETERSELECTCONNECT") as IPowerMeterSelectConnect;
		}

		private IPowerMeterConfig PowerMeterConfig
		{
			get
			{
				IPMInfo PMInfo = PowerMeterConnector?.SelectedPowerMeterInfo;
				if (PMInfo != null)
				{
					return (PowerMeterTrunk.GetInterfaceX(PMInfo.FileName) as ISupportGetInterfaceX)?.GetInterfaceX("POWERMETERCONFIG") as IPowerMeterConfig;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The wavelength, for the trunk's saved state.
		/// </summary>
		public IPersistentStateDictionary GetState()
		{
			return new PersistentStateDictionary { { nameof(Wavelength), Wavelength } };
		}

		/// <summary>
		/// Sets the saved wavelength, which reaches the device only while configuration is
		/// available.
		/// </summary>
		public void SetState(IPersistentStateDictionary state)
		{
			if (state != null && state.TryGetValue(nameof(Wavelength), out int wavelength))
			{
				Wavelength = wavelength;
			}
		}
	}
}
