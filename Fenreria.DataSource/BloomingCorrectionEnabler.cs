/*
 * Forwards blooming-correction settings to whichever camera trunk is selected, looking it up on
 * every access so that a change of camera is followed. The wavelength is kept here and sent again
 * each time Enabled is set, so a camera selected after the wavelength was given still receives it.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Passes the wavelength and the switch to the selected camera's own blooming correction
    /// (its BLOOMING_ENABLER); a camera without one has no correction available.
    /// </summary>
    public class BloomingCorrectionEnabler : IBloomingCorrectionEnabler
    {
        private readonly ISupportGetInterfaceX _dsTrunk;
        private int _waveLength;

        public BloomingCorrectionEnabler(ISupportGetInterfaceX dsTrunk)
        {
            _dsTrunk = dsTrunk;
        }

        /// <summary>
        /// Null when no camera trunk is selected or it offers no BLOOMING_ENABLER. Callers then
        /// read the correction as unavailable and disabled, and ignore sets.
        /// </summary>
        private IBloomingCorrectionEnabler Camera =>
            _dsTrunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT").RawDataSourceTrunk?.GetInterfaceX("BLOOMING_ENABLER") as IBloomingCorrectionEnabler;

        public int WaveLength
        {
            set
            {
                _waveLength = value;
                var camera = Camera;
                if (camera != null)
                    camera.WaveLength = value;
            }
        }

        public bool CorrectionIsAvailable => Camera?.CorrectionIsAvailable ?? false;

        public bool Enabled
        {
            get => Camera?.Enabled ?? false;
            set
            {
                var camera = Camera;
                if (camera == null)
                    return;

                camera.WaveLength = _waveLength;
                camera.Enabled = value;
            }
        }
    }
}
