/*
 * Drives one beam profiler over a serial port: Connect opens the port named in an IBPInfo, points
 * the port communicator from the hardware trunk at it, and starts a one-second timer that polls
 * body and camera temperature. Most properties forward to that communicator, which returns empty
 * strings when it has no port. The offset properties also keep cached copies that persistence can
 * fill while disconnected. Most members treat a non-null _port as "connected", but ID and
 * BeamwidthBasis check _currentDeviceInfo instead. Registered IDeviceChange listeners hear about
 * connection, ID and temperature changes, and EventRefresh replays all four to one listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;
using EvsaLix.Results;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using BeamPeekCommon;
using BeamPeekCommon.Routers;

namespace BeamPeekHardware
{
    public sealed class BPDevice : IBPDevice, ISupportServerChange, IPersistent, IDisposable
    {
        /// <summary>
        /// A missing error log throws, but a missing port communicator is only logged and
        /// construction continues.
        /// </summary>
        public BPDevice( ISupportGetInterfaceX hardwareTrunk )
        {
            _errorLog = hardwareTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog;

            if(_errorLog == null)
                throw new InvalidOperationException("BPDevice cannot find the error log in the hardware trunk");

            _callbacks = new ServerChangeCollection< IDeviceChange >( "C:\\agent\\_work\\29\\s\\BeamPeek\\Source\\BeamPeekHardware\\BPDevice.cs" );

            _portCommunicator = hardwareTrunk.GetInterfaceX("PORT_COMMUNICATOR") as IBPPortCommunicator;

            if ( _portCommunicator == null )
                _errorLog.Log( ErrorID.Generic, "BPDevice was unable to find the port communicator in the hardware trunk" );

            // Temperatures start as NORMAL so listeners read a defined value before the first
            // poll.
            _bodyTemp    = TempIndicator.NORMAL;
            _camaraTemp = TempIndicator.NORMAL;
        }

#region IBPDevice members
        public bool Connect( IBPInfo deviceInfo )
        {
            if (deviceInfo == null)
            {
                _errorLog.Log( ErrorID.Generic, "Connection failed, deviceInfo argument was null" );
                return false;
            }

            // Serializes concurrent Connect calls; Disconnect and the timer callback do not take
            // this lock.
            lock( connectionLock )
            {
                // IsConnectedTo returns false without reading its argument when no port is open,
                // so a first connection with a null _currentDeviceInfo skips Disconnect.
                if ( IsConnectedTo( _currentDeviceInfo ) )
                    Disconnect();

                _currentDeviceInfo = deviceInfo;
                _port = deviceInfo.Port;

                if ( _port == null )
                {
                    _errorLog.Log( ErrorID.Generic, "Connection failed, no port found in the IBPInfo" );
                    return false;
                }

                try
                {
                    _port.Open();
                }
                catch (Exception e)
                {
                    // _port is cleared first so Disconnect does not Close the port that failed to
                    // open; Disconnect still clears the device info and notifies listeners.
                    _port = null;
                    Disconnect();
                    _errorLog.Log( ErrorID.BPCONNFAIL, "Error: Connection failed with exception \"" + e.Message + "\"" );
                    return false;
                }

                // Must follow a successful Open, because the communicator sends every query to the
                // port it was last given.
                _portCommunicator.SetPort( _port );

                // Each read sends a query over the new port; only the offset getters keep their
                // result, refreshing the cached _xOffset, _yOffset and _focalPlaneOffset.
                var power = PowerMeter;
                var wavelength = Wavelength;

                var xOffset = YOffset;
                var yOffset = XOffset;
                var focalPlane = FocalPlaneOffset;

                var camera = Camera;

                // The ID setter writes the stored alias back to the device only if it passes
                // IsAliasValid and differs from what the device reports; only then does IdChanged
                // fire.
                ID = _currentDeviceInfo.ID;
                _callbacks.CallAll( cb => cb.BodyTempChanged( this ) );
                _callbacks.CallAll( cb => cb.CameraTempChanged( this ) );
                _callbacks.CallAll( cb => cb.ConnectionChanged( this ) );

                // The first temperature poll runs one second after connecting and then every
                // second on a thread-pool thread.
                _tempTimer = new Timer( (CheckTemps), null, 1000, 1000 );
            }

            return true;
        }


        /// <summary>
        /// Teardown errors are swallowed so listeners are still told of the change after a partial
        /// failure; the timer is disabled before it is disposed so no further polls are scheduled.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _tempTimer?.Change(-1,-1);
                _tempTimer?.Dispose();
                _port?.Close();

                _currentDeviceInfo = null;
                _port = null;

                _bodyTemp   = TempIndicator.NORMAL;
                _camaraTemp = TempIndicator.NORMAL;
            }
            catch
            {
            }

            _callbacks.CallAll( cb => cb.ConnectionChanged( this ) );
        }

        public string SN
        {
            get { return _currentDeviceInfo != null ? _currentDeviceInfo.SN : string.Empty; }
        }

        public string Camera
        {
            get { return _portCommunicator.CameraSN; }
        }

        public string PowerMeter
        {
            get { return _portCommunicator.PowerMeterSN; }
        }

        public string ID
        {
            get
            {
                // Empty while no device info is held; otherwise a live query to the device on
                // every read.
                return _currentDeviceInfo != null ? _portCommunicator.ID : string.Empty;
            }
            set
            {
                // The stored IBPInfo is then rebuilt keeping port, SN and InUse, with the ID read
                // back from the device rather than the value passed in.
                if (_currentDeviceInfo != null && IsAliasValid(value) && _portCommunicator.ID != value)
                {
                    _portCommunicator.ID = value;
                    _currentDeviceInfo = new BPInfo(CurrentDevice.Port, CurrentDevice.SN, _portCommunicator.ID, CurrentDevice.InUse);
                    _callbacks.CallAll(cb => cb.IdChanged(this));
                }
            }
        }

        public string Wavelength
        {
            get { return _portCommunicator.WL; }
            set
            {
                // Nothing is sent while no port is open.
                if ( _port != null ) 
                    _portCommunicator.WL = value;
            }
        }

        public string FocalPlaneOffset
        {
            get
            {
                // While a port is open the cache is refreshed from the device; otherwise the last
                // cached value is returned, which SetState may have filled. The setter only
                // changes the cache and sends nothing to the device.
                if ( _port != null )
                {
                    _focalPlaneOffset = _portCommunicator.FocalPlaneOffset;
                }
                return _focalPlaneOffset;
            }

            set
            {
                _focalPlaneOffset = value;
            }
        }

        /// <summary>
        /// Sends both offsets in one command; the cached _xOffset and _yOffset change only on the
        /// next getter read while connected.
        /// </summary>
        public void SetXYOffset(string xOffset, string yOffset )
        {
            _portCommunicator.SetXYOffset(xOffset, yOffset);
        }

        public string XOffset
        {
            // Same caching as FocalPlaneOffset; values reach the device only through SetXYOffset.
            get
            {
                if ( _port != null )
                {
                    _xOffset = _portCommunicator.XOffset; 
                }
                return _xOffset;
            }

            set
            {
                _xOffset = value;
            }
        }

        public string YOffset
        {
            get
            {
                if ( _port != null )
                {
                    _yOffset = _portCommunicator.YOffset;
                }
                return _yOffset;
            }
            set
            {
                _yOffset = value;
            }
        }

	    public BeamWidthBasisType BeamwidthBasis
		{
		    // Maps the device reply back to the enum. An empty reply from no port or a failed
		    // query gives NotSet, "PerPeak" gives PercentOfPeak, and an unmapped reply throws.
		    get { return GetBeamWidthFromDeviceString( _portCommunicator.BWBasis ); }
		    set
            {
                // Values without a device string, such as NotSet, are ignored.
                if ( _currentDeviceInfo != null && _beamWidthBasisToDeviceString.ContainsKey( value ))
                    _portCommunicator.BWBasis = _beamWidthBasisToDeviceString[value]; 
            }
		}

		/// <summary>
		/// One table serves both directions: the getter inverts it on each call, so keys and values
		/// must stay one-to-one.
		/// </summary>
		private Dictionary<BeamWidthBasisType, string> _beamWidthBasisToDeviceString = new Dictionary<BeamWidthBasisType, string>() 
		{
			{ BeamWidthBasisType.D4Sigma, "D4Sigma" },
			{ BeamWidthBasisType.PercentOfPeak, "PerPeak" },
			{ BeamWidthBasisType.SmallestSlit, "SAProg" },
		};

        public  TempIndicator BodyTemperature
        {
            get { return _bodyTemp; }
            private set
            {
                // Raising the event only on a real change keeps the one-second poll from notifying
                // listeners every tick.
                if ( value == _bodyTemp )
                    return;

                _bodyTemp = value;
                _callbacks.CallAll(cb => cb.BodyTempChanged( this ) );
            }
        }

        public  TempIndicator CameraTemperature
        {
            get { return _camaraTemp; }
            private set 
            {
                if ( value == _camaraTemp )
                    return;

                _camaraTemp = value;
                _callbacks.CallAll(cb => cb.CameraTempChanged( this ) );
            }
        }

        public  IBPInfo CurrentDevice
        {
            get { return _currentDeviceInfo; }
        }
#endregion

        
        /// <summary>
        /// Matches by port name only, so a new port object for the same COM port counts as
        /// connected; BPEnumerator uses this to recognise the port this device holds.
        /// </summary>
        public bool IsConnectedTo( IBPInfo deviceInfo )
        {
            return _port != null && _port.PortName == deviceInfo.Port.PortName;
        }

#region ISupportServerChange Members

        public bool AddCallback( IServerChange callback )
        {
            return _callbacks.AddCallback( callback as IDeviceChange );
        }

        public bool RemoveCallback( IServerChange callback )
        {
            return _callbacks.RemoveCallback( callback as IDeviceChange );
        }
#endregion

#region ISupportEventRefresh Members

        /// <summary>
        /// Brings one listener up to date with the current state at once; listeners of other types
        /// are ignored.
        /// </summary>
        public void EventRefresh( IServerChange callback )
        {
            var cb = callback as IDeviceChange;
            if ( cb == null )
                return;

            cb.BodyTempChanged( this );
            cb.CameraTempChanged( this );
            cb.ConnectionChanged( this );
            cb.IdChanged( this );
        }
#endregion

#region Helpers

        /// <summary>
        /// Timer callback issuing two device queries per tick. "over" maps to Hot and "warning" to
        /// FAN. Anything else maps to NORMAL, including the empty string a failed query returns.
        /// The match is exact and case-sensitive.
        /// </summary>
        private void CheckTemps( object state )
        {
            if (_port == null)
                return;

            TempIndicator bodyTemp;
            switch ( _portCommunicator.BodyTemp )
            {
                case "over":
                    bodyTemp = TempIndicator.Hot;
                    break;
                case "warning":
                    bodyTemp = TempIndicator.FAN;
                    break;
                default:
                    bodyTemp = TempIndicator.NORMAL;
                    break;
            }

            BodyTemperature = bodyTemp;

            TempIndicator cameraTemp;
            switch (_portCommunicator.CameraTemp)
            {
                case "over":
                    cameraTemp = TempIndicator.Hot;
                    break;
                case "warning":
                    cameraTemp = TempIndicator.FAN;
                    break;
                default:
                    cameraTemp = TempIndicator.NORMAL;
                    break;
            }

            CameraTemperature = cameraTemp;
        }

	    private BeamWidthBasisType GetBeamWidthFromDeviceString( string deviceValue )
	    {
		    if ( string.IsNullOrEmpty( deviceValue ) )
			    return BeamWidthBasisType.NotSet;

		    else if ( !_beamWidthBasisToDeviceString.ContainsValue( deviceValue ) )
			    throw new NotImplementedException( "How this beam width basis will be written to device has not been defined" );

		    else
			    return _beamWidthBasisToDeviceString.ToDictionary(x => x.Value, x => x.Key)[deviceValue];
	    }

	    /// <summary>
	    /// Stops only the temperature timer; the port stays open unless Disconnect is called.
	    /// </summary>
	    public void Dispose()
	    {
	        _tempTimer?.Dispose();
	    }

	    #endregion

        #region Presistence Members
        /// <summary>
        /// Reading the properties refreshes each offset from the device when connected, so the
        /// saved values come from the device rather than the cache.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var d = new PersistentStateDictionary();
            d.Add(CalibrationStates.XOFFSET.ToString(), XOffset );
            d.Add(CalibrationStates.YOFFSET.ToString(), YOffset );
            d.Add(CalibrationStates.FOCALPLANE.ToString(), FocalPlaneOffset );
            return d;
        }

        public void SetState(IPersistentStateDictionary state)
        {
            // State is applied only while disconnected, so it never overrides offsets from a live
            // device; it fills the caches only and sends nothing to the device.
            if (_port != null)
                return;

            var xOffset = "0";
            state.TryGetValue(CalibrationStates.XOFFSET.ToString(), out xOffset);

            var yOffset = "0";
            state.TryGetValue(CalibrationStates.YOFFSET.ToString(), out yOffset);

            var planeOffset = "0";
            state.TryGetValue(CalibrationStates.FOCALPLANE.ToString(), out planeOffset);

            //offset
            XOffset = xOffset;
            YOffset = yOffset;

            //focal plane
            FocalPlaneOffset = planeOffset;

            // ConnectionChanged prompts listeners to re-read the restored values.
            _callbacks.CallAll(cb => cb.ConnectionChanged(this));
        }
        #endregion

        /// <summary>
        /// Accepts 1 to 20 ASCII letters or digits: "Lab01" passes, "Lab 01" fails on the space,
        /// and a 21-character alias fails on length.
        /// </summary>
        public static bool IsAliasValid(string value)
        {
            var regex = new Regex("^[a-zA-Z0-9]*$");
            return !string.IsNullOrEmpty(value) && value.Length > 0 && value.Length <= 20 && regex.IsMatch(value);
        }

        #region Members

        private readonly IErrorLog _errorLog;
        private readonly ServerChangeCollection< IDeviceChange > _callbacks;
        private readonly IBPPortCommunicator _portCommunicator;
        private Timer _tempTimer;
        private IBPInfo _currentDeviceInfo;
        private TempIndicator _camaraTemp;
        private TempIndicator _bodyTemp;

        private object connectionLock = new object();

        /// <summary>
        /// Non-null means an open connection; getters and the temperature poll check it before
        /// querying.
        /// </summary>
        private ISerialPort _port;
        private string _xOffset = string.Empty;
        private string _yOffset = string.Empty;
        private string _focalPlaneOffset = string.Empty;
        #endregion
    }
}
