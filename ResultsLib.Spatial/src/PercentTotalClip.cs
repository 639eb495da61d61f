/*
 * Computes pixel clip levels from a histogram of the current line set. A level is the lowest bin
 * at which the bins from the top, summed as count × bin value, reach a set fraction of the summed
 * shifted pixel values. One level uses the percent-total setting. A second follows the beam-width
 * basis type, using a fixed fraction, the knife-edge setting or the first level. Settings arrive
 * through a change router that InitializeDependentResults registers with the engine's settings
 * manager and Dispose removes; the handlers update fields and clear _upToDate. ReceiveData
 * supplies the frame's normalized shift, which sets the width of each histogram bin.
 */
using System;

using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Settings;
using Fenreria.Interfaces.ResultEngine;

using EvsaLix.Configuration;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.Spatial
{
    public class PercentTotalClip : Fenreria.ResultEngine.Calculation2D, IProgrammableCalculation
    {
        private IManageProgrammableSettings _settingsManager;
        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
        private readonly IResult _percentTotalClip;
        private readonly IResult _beamWidthBasisClip;

        /// <summary>
        /// Bit shift taken from the last frame; Calculate raises any value below 15 to 16.
        /// </summary>
        private int _normalizedShift;

        public PercentTotalClip()
        {
            DefaultGroup = "spatial";
            _percentTotalClip = AddResult("PercentTotalClip", ResultType.IntegerPrecision);
            _percentTotalClip.Hide();
            _beamWidthBasisClip = AddResult("PercentTotalClipBasedOnBeamWidthBasis", ResultType.IntegerPrecision);
            _beamWidthBasisClip.Hide();
            _settingsChangeRouter.PercentTotalSettingsChange += _settingsChangeRouter_PercentTotalSettingsChange;
            _settingsChangeRouter.KnifeEdgeSettingsChange += _settingsChangeRouter_KnifeEdgeSettingsChange;
            _settingsChangeRouter.BeamWidthBasisSettingsChange +=
                _settingsChangeRouter_BeamWidthBasisSettingsChange;
        }

        /// <summary>
        /// Fraction of the total used for PercentTotalClip; it stays 0.865 until settings replace
        /// it.
        /// </summary>
        private double _percentTotalClip_setting = 0.865;
        /// <summary>
        /// Fraction for the KnifeEdgeProgrammable basis until a knife-edge setting arrives.
        /// </summary>
        private double _knifeEdgeProgClip_setting = 0.9;
        /// <summary>
        /// Selects the fraction for the second result. It stays D4Sigma until settings change it,
        /// and Calculate's switch has no case for D4Sigma, so that type leaves long.MinValue.
        /// </summary>
        private BeamWidthBasisType _beamWidthType = BeamWidthBasisType.D4Sigma;

        void _settingsChangeRouter_KnifeEdgeSettingsChange(object sender)
        {
            // Reads through the stored manager rather than the sender, so it relies on
            // InitializeDependentResults having run.
            var settings = _settingsManager.GetSettings(ProgrammableCalculationNames.KnifeEdge.ToString());

            // The fraction kept is one minus the setting, so a programmable clip of 0.1 becomes
            // 0.9. A missing key leaves the previous value.
            if (settings.ContainsKey(KnifeEdgeSettings.ProgrammableClip.ToString()))
                _knifeEdgeProgClip_setting = 1-(double)settings[KnifeEdgeSettings.ProgrammableClip.ToString()];

            _upToDate = false;
        }

        void _settingsChangeRouter_BeamWidthBasisSettingsChange(object sender)
        {
            // A sender that is not a settings manager fails this cast with InvalidCastException. A
            // null sender passes the cast and is turned into InvalidOperationException below.
            var settingsManager = (IManageProgrammableSettings)sender;
            if (settingsManager == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            var nodes = settingsManager.GetSettings(ProgrammableCalculationNames.BeamWidthBasis.ToString());
            // A missing key keeps the current type.
            if (nodes.ContainsKey(BeamWidthBasisSettings.BeamWidthBasisOption.ToString()))
                _beamWidthType = (BeamWidthBasisType)nodes[BeamWidthBasisSettings.BeamWidthBasisOption.ToString()];
            _upToDate = false;
        }
        
        public override void ReceiveData(IFrame frame, Fenreria.Interfaces.ResultEngine.ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            // Only the shift is kept from the frame; the pixel data is read from the line
            // collection.
            _normalizedShift = frame.NormalizedShift;
        }

        public override void InitializeDependentResults()
        {
            this._settingsManager = (IManageProgrammableSettings)((ISupportGetInterfaceX)this._engine).GetInterfaceX(ResultEngineInterfaces.ResultSettings.ToString());

            if (this._settingsManager == null)
                throw new InvalidOperationException(this.Name + " calculation is unable to find the result settings");

            // A failed registration throws, since the settings handlers are reached only through
            // this router.
            if (!this._settingsManager.AddCallback(this._settingsChangeRouter))
                throw new InvalidOperationException(this.Name + " calculation failed to register for settings change events");

            this._settingsManager.EventRefresh(this._settingsChangeRouter);
        }

        public override void Dispose()
        {
            this._settingsManager.RemoveCallback(this._settingsChangeRouter);
            base.Dispose();
        }

        void _settingsChangeRouter_PercentTotalSettingsChange(object sender)
        {
            var settingsManager = (IManageProgrammableSettings)sender;
            if (settingsManager == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            // Goes through SetProgrammableSettings, which also persists the current value when the
            // key is missing.
            SetProgrammableSettings(settingsManager.GetSettings(ProgrammableCalculationNames.PercentTotalClip.ToString()));
        }
        
        public override void Calculate()
        {
            var normalizedShift = _normalizedShift;
            const int minShift = 15;
            // Shifts under 15 become 16, so the array is at most 2^17 entries (shift 15). For
            // example, shift 16 gives 1 << (32 − 16) = 65,536 bins.
            if (normalizedShift < minShift)
                normalizedShift = minShift + 1;
            var history = new int[1 << (sizeof(int)*8-normalizedShift)];
            var data = this._lines.Data;
            int frameWidth = this._lines.FrameWidth;
            long total = 0;
            // Runs sequentially over one shared histogram and total.
            foreach (ILineDef line in this._lines.Lines)
            {
                var start = line.Start;
                var y = (int)start.Y;
                var frameWidthTimesY = y*frameWidth;
                var xEnd = (int) line.End.X + 1;
                for (var x = (int)start.X; x < xEnd; x++)
                {
                    /*  This rounding lowers the resolution of the histogram
                     *      and therefore lowers the resolution of the clip value
                     *  In general, it may be best to scale down the original image
                     *      to something like 12 bits and then make this histogram
                     *      at the full 12 bits */
                    var pixelVal =
                        (data[frameWidthTimesY + x] + (1 << (normalizedShift - 1))) >> normalizedShift;
                    // Adding half a bin before the shift rounds to the nearest bin: with shift 16,
                    // 100000 becomes (100000 + 32768) >> 16 = 2. The total takes the value before
                    // negatives are clamped.
                    total += pixelVal;

                    if (pixelVal< 0)
                    {
                        pixelVal = 0;
                    }

                    // Negative values are counted in bin 0.
                    history[pixelVal]++;
                }
            }
            // The returned level is shifted back into raw pixel units.
            var clipPercentValResult = calcClip(history, total, normalizedShift, _percentTotalClip_setting);
            this._percentTotalClip.Value = clipPercentValResult;
            long clipPercentBasedOnBeamWidthBasis = long.MinValue;
            // The two Afnor types use the fixed fractions 0.90 and 0.84. Any type without a case,
            // such as D4Sigma, leaves long.MinValue.
            switch (this._beamWidthType)
            {
                case BeamWidthBasisType.AfnorBest4Sigma:
                    clipPercentBasedOnBeamWidthBasis = calcClip(history, total, normalizedShift, 0.90);
                    break;
                case BeamWidthBasisType.AfnorBest2Sigma:
                    clipPercentBasedOnBeamWidthBasis = calcClip(history, total, normalizedShift, 0.84);
                    break;
                case BeamWidthBasisType.KnifeEdgeProgrammable:
                    clipPercentBasedOnBeamWidthBasis = calcClip(history, total, normalizedShift, this._knifeEdgeProgClip_setting);
                    break;
                case BeamWidthBasisType.PercentTotal:
                    clipPercentBasedOnBeamWidthBasis = clipPercentValResult;
                    break;
            }
            this._beamWidthBasisClip.Value = clipPercentBasedOnBeamWidthBasis;
        }

        /// <summary>
        /// Walks bins from the top, adding count × bin index, until the sum reaches total ×
        /// clipPercent. The loop's increment runs after each passing test, so index ends one below
        /// the last bin added, and index + 1 is the lowest bin included, shifted back to raw units.
        /// For example, bins 3:2, 2:5 and 1:10 give a total of 26; at 0.5 the target is 13, the sum
        /// goes 6 then 16, and the result is 2 &lt;&lt; shift. A target of zero or less adds no bin
        /// and returns the array length shifted.
        /// </summary>
        private long calcClip(int[] history, double total, int shift, double clipPercent)
        {
            var clip = (long)(total * clipPercent);
            var foundTotal = 0L;
            var index = 0;
            for (index = history.Length - 1;
                foundTotal < clip && index >= 0;
                foundTotal += (long)history[index] * index, index--)
            {
            }
            return ((index + 1) << shift);
        }

        public double PercentTotalClip_Setting
        {
            get { return this._percentTotalClip_setting; }
            set
            {
                // Only a changed value clears _upToDate.
                if (this._percentTotalClip_setting != value)
                {
                    this._percentTotalClip_setting = value;
                    this._upToDate = false;
                }
            }
        }

        #region IProgrammableCalculation Members

        /// <summary>
        /// Sets the fraction through PercentTotalClip_Setting, so re-sending the same value leaves
        /// _upToDate untouched.
        /// </summary>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            bool save = false;
            // The unboxing cast needs the stored value to be a boxed double; any other boxed type
            // throws InvalidCastException.
            if (nodes.ContainsKey(PercentTotalClipSettings.PercentTotalClipValue.ToString()))
                this.PercentTotalClip_Setting = (double)nodes[PercentTotalClipSettings.PercentTotalClipValue.ToString()];
            else
                save = true;

            // If the node didn't exist, persist the node.
            if (save)
            {
                // Temporarily remove the event handler. Otherwise, it will get called right after adding the programmble setting.
                this._settingsChangeRouter.PercentTotalSettingsChange -= _settingsChangeRouter_PercentTotalSettingsChange;

                // The value persisted is the current fraction, which is 0.865 unless the property
                // was set beforehand.
                this._settingsManager.AddSettings(ProgrammableCalculationNames.PercentTotalClip.ToString(), GetProgrammableSettings());

                // Put the event handler back.
                this._settingsChangeRouter.PercentTotalSettingsChange += _settingsChangeRouter_PercentTotalSettingsChange;
            }
        }

        #endregion

        #region IPersistent Members

        public IPersistentStateDictionary GetProgrammableSettings()
        {
            // One-entry dictionary keyed by the PercentTotalClipValue name, the same key
            // SetProgrammableSettings reads, so a stored value round-trips.
            var p = new PersistentStateDictionary
                {
                    {
                        PercentTotalClipSettings.PercentTotalClipValue.ToString(), this._percentTotalClip_setting
                    }
                };
            return p;
        }

        #endregion

    }
}
