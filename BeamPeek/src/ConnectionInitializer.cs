namespace BeamPeek
{
	using System;
	using System.Collections.Generic;
	using BeamPeek.Interfaces.Common;
	using BeamPeek.Interfaces.BeamPeek;
	using BeamPeek.Interfaces.Hardware;
	using Fenreria.Interfaces.ResultEngine;
	using Fenreria.TreePattern.Interfaces;
	using Fenreria.Shared;

	/// <summary>
	/// Class responsible for starting the services via the connector
	/// </summary>
	public class ConnectionInitializer : IConnectionInitializer, ISupportServerChange
	{
		/// <summary>
		/// The BeamPeek Trunk
		/// </summary>
		private ISupportGetInterfaceX _bpTrunk;

		/// <summary>
		/// The trunk for data source communication
		/// </summary>
		private ISupportGetInterfaceX _dataSourceTrunk;

		/// <summary>
		/// The trunk for hardware communication
		/// </summary>
		private ISupportGetInterfaceX _hardwareTrunk;

		/// <summary>
		/// The trunk for communicating with the result engine
		/// </summary>
		private ISupportGetInterfaceX _resultEngineTrunk;

		/// <summary>
		/// The error log
		/// </summary>
		private IErrorLog _errLog;

		/// <summary>
		/// Enum describing the connection status 
		/// </summary>
		private InitStatus _initStatus;

		/// <summary>
		/// Callback collection holder
		/// </summary>
		private ServerChangeCollection<IConnectionInitializerChange> _callbacks = new ServerChangeCollection<IConnectionInitializerChange>(@"C:\agent\_work\29\s\BeamPeek\Source\BeamPeek\ConnectionInitializer.cs");

		/// <summary>
		/// Constructor of a ConnectionInitializer
		/// </summary>
		/// <param name="bpTrunk">The trunk</param>
		public ConnectionInitializer(ISupportGetInterfaceX bpTrunk)
		{
			// The error log is required because every later failure is reported through it, so
			// construction fails outright when it cannot be resolved.
			_bpTrunk = bpTrunk ?? throw new ArgumentNullException("bpTrunk");
			_errLog = _bpTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog;

			if (_errLog == null)
			{
				throw new InvalidOperationException("ConnectionInitializer could not find the ErrorLog");
			}

			// The setter only notifies callbacks on an actual change, so this sets the starting
			// state without raising an event unless the field's default differs.
			ConnectionStatus = InitStatus.NoConnection;
		}

		/// <summary>
		/// Initializes the connector.
		/// </summary>
		/// <returns>The resulting connection status</returns>
		public InitStatus Initialize()
		{
			// Resetting to NoConnection first makes a repeated call report a fresh transition
			// instead of keeping a Connected or Failed state from the previous attempt.
			ConnectionStatus = InitStatus.NoConnection;

			// start the BeamGage connection
			InitializeBeamGage();

			// the BP device enumeration
			var bpInfos = EnumerateBPDevices();

			// we have no beampeek device available, quit out
			if (bpInfos.Count == 0)
			{
				// An empty list leaves whatever status EnumerateBPDevices set: Failed when the
				// enumerator could not be found, otherwise NoConnection.
				return ConnectionStatus;
			}

			// if we have more then one beampeek device available, we'll time out here
			if (ConnectionStatus == InitStatus.TimedOut)
			{
				// With more than one free device, EnumerateBPDevices has set TimedOut and nothing
				// is connected, because there is no rule for choosing between them.
				return ConnectionStatus;
			}

			// get the connector
			switch (DataSourceTrunk.GetInterfaceX("CONNECTOR") as IBeamPeekConnector)
			{
				// A missing connector is logged and reported as Failed without attempting any
				// connection.
				case null:
					_errLog.Log(ErrorID.Generic, "ConnectionInitializer can not find a select connector in the beampeek trunk");
					ConnectionStatus = InitStatus.Failed;
					return ConnectionStatus;
				case IBeamPeekConnector bpConnector:
					try
					{
						// Exactly one free device remains at this point, so index 0 is the only
						// candidate.
						var connected = bpConnector.Connect(bpInfos[0]);
						if (!connected)
						{
							ConnectionStatus = InitStatus.Failed;
							return ConnectionStatus;
						}
					}
					catch
					{
						// An exception from Connect is treated the same as a false return; the
						// exception itself is not logged.
						ConnectionStatus = InitStatus.Failed;
						return ConnectionStatus;
					}
					break;
			}

			// Reached only after Connect returned true.
			ConnectionStatus = InitStatus.Connected;
			return ConnectionStatus;
		}

		/// <summary>
		/// Enables the automatic aperture
		/// </summary>
		private void InitializeBeamGage()
		{
			// Aperture setup failures are logged only; they do not change the status, and
			// Initialize still goes on to enumerate devices.
			if (DataSourceTrunk == null)
			{
				_errLog.Log(ErrorID.Generic, "ConnectionInitializer failed to initiate BG");
				return;
			}

			// get the auto aperture object and enable it
			if (!(ResultEngineTrunk.GetInterfaceX("AUTO_APERTURE") is IAutoAperture autoCal))
			{
				_errLog.Log(ErrorID.Generic, "ConnectionInitializer cannot find the automation calibration object");
				return;
			}

			autoCal.IsEnabled = true;
		}

		/// <summary>
		/// Enumerates the connected BeamPeek devices.
		/// </summary>
		private IList<IBPInfo> EnumerateBPDevices()
		{
			// Devices reported as InUse are skipped, so only free devices count toward the none,
			// one or many decision.
			IList<IBPInfo> availableBPInfos = new List<IBPInfo>();

			// get the enumerator from the hardware trunk
			if (!(HardwareTrunk?.GetInterfaceX("ENUMERATOR") is IBPEnumerator fenreriaBPEnumerator))
			{
				_errLog.Log(ErrorID.Generic, "ConnectionInitializer can not find the enumerator in the hardware trunk");
				ConnectionStatus = InitStatus.Failed;
				return availableBPInfos;
			}

			foreach (var info in fenreriaBPEnumerator.Enumerate())
			{
				if (!info.InUse)
				{
					availableBPInfos.Add(info);
				}
			}

			// NoConnection here may later be overridden by the caller; Initialize returns it
			// directly when the list is empty.
			if (availableBPInfos.Count == 0)
			{
				ConnectionStatus = InitStatus.NoConnection;
			}

			// if we have more then one available we'll time out because we don't know which one we should connect to
			if (availableBPInfos.Count > 1)
			{
				// TimedOut is the signal Initialize checks to stop before connecting when the
				// choice is ambiguous.
				ConnectionStatus = InitStatus.TimedOut;
			}

			return availableBPInfos;
		}

		/// <summary>
		/// Adds a callback to the object
		/// </summary>
		/// <param name="callback">The callback</param>
		/// <returns>True if the callback was added to the collection</returns>
		public bool AddCallback(IServerChange callback)
		{
			return _callbacks.AddCallback(callback as IConnectionInitializerChange);
		}

		/// <summary>
		/// Removes a callback from the object
		/// </summary>
		/// <param name="callback">The callback</param>
		/// <returns>True if the callback was removed from the collection</returns>
		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as IConnectionInitializerChange);
		}

		/// <summary>
		/// Triggers a refresh event on the object
		/// </summary>
		/// <param name="callback">The callback to receive the refresh</param>
		public void EventRefresh(IServerChange callback)
		{
			if (callback is IConnectionInitializerChange connectionCallback)
			{
				connectionCallback.ConnectionStatusChange(this);
			}
		}

		/// <summary>
		/// Property to get the hardware trunk, if the trunk is missing, an error will be logged
		/// </summary>
		private ISupportGetInterfaceX HardwareTrunk
		{
			get
			{
				// A found trunk is cached, but a null result is not, so each access retries the
				// lookup and logs again while the trunk is missing.
				if (_hardwareTrunk == null)
				{
					_hardwareTrunk = _bpTrunk.GetInterfaceX("HARDWARE_TRUNK") as ISupportGetInterfaceX;
				}

				if (_hardwareTrunk == null)
				{
					_errLog.Log(ErrorID.Generic, "ConnectionInitializer failed to get the hardware trunk");
				}

				return _hardwareTrunk;
			}
		}

		/// <summary>
		/// Gets the data source trunk
		/// </summary>
		private ISupportGetInterfaceX DataSourceTrunk
		{
			get
			{
				if (_dataSourceTrunk == null)
				{
					_dataSourceTrunk = _bpTrunk.GetInterfaceX("DATASOURCE_TRUNK") as ISupportGetInterfaceX;
				}

				if (_dataSourceTrunk == null)
				{
					_errLog.Log(ErrorID.Generic, "ConnectionInitializer failed to get the Beamgage trunk");
				}

				return _dataSourceTrunk;
			}
		}

		/// <summary>
		/// Gets the result engine trunk
		/// </summary>
		private ISupportGetInterfaceX ResultEngineTrunk
		{
			get
			{
				if (_resultEngineTrunk == null)
				{
					_resultEngineTrunk = _bpTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportInterfaceX;
				}

				if (_resultEngineTrunk == null)
				{
					_errLog.Log(ErrorID.Generic, "ConnectionInitializer failed to get the Beamgage trunk");
				}

				return _resultEngineTrunk;
			}
		}

		/// <summary>
		/// Gets the connection status
		/// </summary>
		public InitStatus ConnectionStatus
		{
			get => _initStatus;
			private set
			{
				// The equality check suppresses duplicate notifications, so listeners hear only
				// real state transitions.
				if (_initStatus == value)
				{
					return;
				}

				_initStatus = value;

				// Callbacks receive this instance and read ConnectionStatus themselves, so the
				// field must be assigned before notifying.
				_callbacks.CallAll(r => r.ConnectionStatusChange(this));
			}
		}
	}
}
