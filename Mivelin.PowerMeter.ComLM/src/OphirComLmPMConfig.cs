/*
 * Exposes a power meter's range and wavelength settings for channel 0 through a COM measurement
 * API taken from the trunk at construction. Each list getter re-reads the options and the current
 * index from the device into cached fields, and the Init helpers call them only for that refresh
 * before a getter or setter indexes the cache. Setters stop all streams, apply the change, restart
 * channel 0 and then notify registered callbacks. GetState and SetState save range and wavelength
 * as strings and restore them through the same setters.
 */
using System;
using System.Linq;

using EvsaLix.Configuration;

using Fenreria.Interfaces;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;


namespace Mivelin.PowerMeter.ComLM
{
	/// <summary>
	/// Power meter configuration implementation using the COM measurement API.
	/// </summary>
	public class OphirComLmPMConfig : SingletonRefObject, IPowerMeterConfig, ISupportServerChange, IPersistent
	{
		#region field

		private ICoreLogicTrunk _powerMeterTrunk = null;
	    private IMivelinComLMAPI _comAPI = null;

		/// <summary>
		/// Filled by the Available getters; each index is written by the same device call as its
		/// array, so the pair stays consistent.
		/// </summary>
		private string[] _availableRanges = null;
		private int _currentRangeIndex = 0;
		private string [] _availableWaveLengths = null;
		private int _currentWaveLengthIndex = 0;

		private readonly ServerChangeCollection<IPowerMeterChange> _powerMeterChangeCallbacks = new ServerChangeCollection<IPowerMeterChange>();

		#endregion

		#region Ctor

		public OphirComLmPMConfig(ICoreLogicTrunk pMTrunk)
		{
			_powerMeterTrunk = pMTrunk ?? throw new ArgumentNullException("pMTrunk");
			// The as-cast yields null for a missing or differently typed interface, so the check
			// below covers both cases.
			_comAPI = _powerMeterTrunk.GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_COM_LM_API.ToString()) as IMivelinComLMAPI;
			if (null == _comAPI)
				throw new InvalidOperationException("Unable to find the api needed for the power meter configuration");
	    }

		#endregion

		#region IPowerMeterConfig

		public string[] AvailableRanges
		{
			get
			{
				object value;
				// The out parameter writes straight into _currentRangeIndex, so reading this
				// property also refreshes the selection Range uses.
				_comAPI.GetRanges(0, out _currentRangeIndex, out value);
				// A payload that is not a string array becomes an empty list, so Range then
				// returns String.Empty.
				_availableRanges = value is string[] ? value as string[] : new string[0];
				return _availableRanges;			
			}
		}

		public string Range
		{
			get
			{
				InitRanges();
				try
				{
					return _availableRanges[_currentRangeIndex];
				}
				catch (IndexOutOfRangeException)
				{
					return String.Empty;
				}
			}
			set
			{
				InitRanges();
				// Unknown values and the already selected value return early, leaving streams and
				// callbacks untouched.
				if (!_availableRanges.Contains(value) || value == _availableRanges[_currentRangeIndex])
					return;
			    _comAPI.StopAllStreams();

				// IndexOf picks the first match if the device lists a range twice.
				_comAPI.SetRange(0, Array.IndexOf(_availableRanges, value));

				_comAPI.StartStream(0);

				_powerMeterChangeCallbacks.CallAll(cb => cb.RangeChange(this));
			}
		}

		public string [] AvailableWaveLengths
		{
			get
			{
				object value;
				_comAPI.GetWavelengths(0, out _currentWaveLengthIndex, out value);
				_availableWaveLengths = value is string[] ? value as string[] : new string[0];
				// The cache keeps empty entries so positions match device indices; only the
				// returned copy is filtered. Example: device list "", "633", "1064" returns two
				// entries, yet "1064" is still cached at index 2.
				return _availableWaveLengths.Where(a => !string.IsNullOrEmpty(a)).ToArray();
			}
		}

		public string WaveLength
		{
			get
			{
				InitWaveLengths();
				try
				{
					return _availableWaveLengths[_currentWaveLengthIndex];
				}
				catch (IndexOutOfRangeException)
				{
					return String.Empty;
				}
			}
			set
			{
				InitWaveLengths();
				// ElementAtOrDefault gives null when the index is outside the cache, so any
				// non-empty value then proceeds.
				if (String.IsNullOrEmpty(value) || value == _availableWaveLengths.ElementAtOrDefault(_currentWaveLengthIndex))
					return;
				_comAPI.StopAllStreams();
				bool discrete;
				int minWavelength;
				int maxWavelength;
				_comAPI.GetWavelengthsExtra(0, out discrete, out minWavelength, out maxWavelength);
				int userEntry = 0;
				if ( discrete )
				{
					// When discrete is true, a non-numeric entry is ignored, and channel 0 streams
					// again.
					if ( !int.TryParse ( value, out userEntry ) )
					{
						_comAPI.StartStream(0);
						return;
					}
					// Clamps into the device limits: with min 400 and max 1100, "1500" becomes
					// 1100 and value becomes "1100".
					userEntry = Math.Max ( Math.Min ( userEntry, maxWavelength ), minWavelength );
					value = userEntry.ToString();
				}

				// A value outside the list overwrites slot 0 with the parsed entry; a fixed list
				// is left as it is.
				int index = Array.IndexOf(_availableWaveLengths, value);
				if ( index == -1 )
				{
					if ( discrete )
						_comAPI.ModifyWavelength ( 0, 0, userEntry );
				}
				else
				{
					// The index is the position in the unfiltered cache, as the device expects.
					_comAPI.SetWavelength(0, index);
				}
				_comAPI.StartStream(0);

				_powerMeterChangeCallbacks.CallAll(cb => cb.WavelengthChange(this));
			}
		}

		public bool WavelengthsAreDiscrete
		{
			get
			{
				// Reading this property restarts channel 0 streaming as a side effect, and it
				// returns the negation of the API's discrete flag.
				_comAPI.StopAllStreams();
				bool discrete;
				int minWavelength;
				int maxWavelength;
				_comAPI.GetWavelengthsExtra ( 0, out discrete, out minWavelength, out maxWavelength );
				_comAPI.StartStream(0);
                return ( !discrete );
			}
		}

		public int MinWavelength
		{
            get
            {
                return (_comAPI.MinWavelength);
			}
		}

        public int MaxWavelength
        {
            get
            {
                return (_comAPI.MaxWavelength);
            }
        }

		#endregion

		#region ISupportServerChange

		public bool AddCallback(IServerChange callback)
		{
			return _powerMeterChangeCallbacks.AddCallback(callback as IPowerMeterChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			// Pushes the current range and wavelength to this one callback only; other callback
			// types are ignored.
			var powerMeterChangeCallback = callback as IPowerMeterChange;
			if (powerMeterChangeCallback == null)
				return;
			powerMeterChangeCallback.RangeChange(this);
			powerMeterChangeCallback.WavelengthChange(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _powerMeterChangeCallbacks.RemoveCallback(callback as IPowerMeterChange);
		}

		#endregion

		#region IPersistent

		public IPersistentStateDictionary GetState()
		{
			// Values come from the getters, so they reflect the device at call time, with
			// String.Empty when no selection is valid.
			return new PersistentStateDictionary
				{
					{PowerMeterConfigurationState.Range.ToString(), Range},
					{PowerMeterConfigurationState.WaveLength.ToString(), WaveLength}
				};
		}

		public void SetState(IPersistentStateDictionary state)
		{
			if (state == null)
				return;
			// Each key is optional; a saved value goes through the setter, so unknown ranges are
			// skipped and each applied change restarts streaming and notifies callbacks.
			if (state.ContainsKey(PowerMeterConfigurationState.Range.ToString()))
				Range = (string)state[PowerMeterConfigurationState.Range.ToString()];
			if (state.ContainsKey(PowerMeterConfigurationState.WaveLength.ToString()))
                WaveLength = (string)state[PowerMeterConfigurationState.WaveLength.ToString()];
		}

		#endregion
        #region Private methods

        private void InitRanges()
        {
            // The result is discarded; the call refreshes the cached list and current index.
            string[] ranges = AvailableRanges;
        }

        private void InitWaveLengths()
        {
            string[] waveLengths = AvailableWaveLengths;
        }

		#endregion
	}
}
