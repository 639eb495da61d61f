/*
 * Computes a beam orientation by passing the centroid, the line data and a clip level to a
 * calculation body that the engine exposes as "LEGACY_ORIENTATION". The clip level comes from the
 * percent-of-total clip result for the integrated and D4Sigma bases, or from the percent-of-peak
 * clip for PercentOfPeak, and only one of the two is held at a time. As in Orientation, the first
 * InitializeDependentResults call only registers for Beamwidth settings changes. Later calls, made
 * from the BeamWidthType setter, acquire the centroids and swap the clip result to match the
 * basis.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;
using EvsaLix.Configuration;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.ResultEngine;
using System;

namespace ResultsLib.Spatial
{
    public class OrientationLegacy : Calculation2D
    {
        private readonly IResult _orientationLegacy;
        private IResult _centroidX;
        private IResult _centroidY;
        /// <summary>
        /// At most one of these two clip results is non-null; InitializeDependentResults releases
        /// one before acquiring the other.
        /// </summary>
        private IResult _percentPeakClip;
        private IResult _percentTotalClip;
        
        private IManageProgrammableSettings _settingsManager = null;
        private readonly object _calculateLock = new object();

        /// <summary>
        /// Filled on first use by CalculationBody and then kept.
        /// </summary>
        private IOrientationLegacyCalculation _orientationCalc;
        
        private BeamWidthBasisType _beamWidthType = BeamWidthBasisType.SecondMoment; // The default calc type

        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();

        public OrientationLegacy()
        {
            Name = "OrientationLegacy";
            DefaultGroup = "spatial";

            _orientationLegacy = AddResult("OrientationLegacy", ResultType.Value);
            _orientationLegacy.Hide();

            _settingsChangeRouter.BeamWidthBasisSettingsChange += _settingsChangeRouter_BeamWidthBasisSettingsChange;
        }

        public BeamWidthBasisType BeamWidthType 
        { 
            get
            {
                return _beamWidthType;
            }

            set
            {
                // The early return needs an unchanged value and a clip result already held; for a
                // basis outside both switch groups no clip is held, so setting it again re-runs
                // initialization.
                if (_beamWidthType == value)
                    if(_percentTotalClip != null || _percentPeakClip != null) // Always must do an intial calc
                        return;

                _beamWidthType = value;

                InitializeDependentResults();
                _upToDate = false;
            }
        }

        public override void Calculate()
        {
            double centroidX = (double)_centroidX.Value;
            double centroidY = (double)_centroidY.Value;

            // Stays at long.MinValue for any basis not listed below, and that value is passed to
            // the calculation body.
            long clipValue = long.MinValue;

            switch (_beamWidthType)
            {
                case BeamWidthBasisType.PercentIntegrated:
                case BeamWidthBasisType.D4Sigma:
                case BeamWidthBasisType.D4SigmaLine:
                    clipValue = (long)_percentTotalClip.Value;
                    break;

                case BeamWidthBasisType.PercentOfPeak:
                    clipValue = (long)_percentPeakClip.Value;
                    break;
            }

            // _lines is the line collection inherited from Calculation2D.
            _orientationLegacy.Value = CalculationBody.Orientation(centroidX, centroidY, _lines, clipValue);
        }

        private IOrientationLegacyCalculation CalculationBody
        {
            get
            {
                if (_orientationCalc == null)
                {
                    // An engine object that is missing or does not implement
                    // IOrientationLegacyCalculation makes the as-cast yield null, which throws
                    // below.
                    _orientationCalc = _engine.GetInterfaceX("LEGACY_ORIENTATION") as IOrientationLegacyCalculation;
                    if (_orientationCalc == null)
                        throw new InvalidOperationException("OrientationLegacy is unable to get the calculation body");
                }

                return _orientationCalc;
            }
        }

        public override void Dispose()
        {
            // Removes the router added in the first InitializeDependentResults call.
            _settingsManager.RemoveCallback(_settingsChangeRouter);

            base.Dispose();
        }

        public override void InitializeDependentResults()
        {
            lock (_calculateLock)
            {
                // The first call only registers and refreshes; the dependent results are acquired
                // in later calls.
                if (_settingsManager == null)
                {
                    _settingsManager = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.ResultSettingsManager.ToString());
                    if (_settingsManager == null)
                        { throw new InvalidOperationException(Name + " calculation is unable to find the result settings"); }

                    if (!_settingsManager.AddCallback(_settingsChangeRouter))
                    { throw new InvalidOperationException(Name + " calculation failed to register for settings change events"); }

                    _settingsManager.EventRefresh(_settingsChangeRouter);
                }
                else
                {
                    // Centroids are acquired once and kept across basis changes, unlike the clip
                    // results.
                    if (_centroidX == null)
                        _centroidX = GetDependentResult("centroidX");

                    if (_centroidY == null)
                        _centroidY = GetDependentResult("centroidY");

                    // re-Initialize
                    switch(_beamWidthType)
                    {
                        // These four bases use the percent-of-total clip, so a held peak clip is
                        // released first.
                        case BeamWidthBasisType.PercentIntegrated:
                        case BeamWidthBasisType.PercentIntegratedLine:
                        case BeamWidthBasisType.D4Sigma:
                        case BeamWidthBasisType.D4SigmaLine:
                            if (_percentPeakClip != null)
                            { 
                                ReleaseDependentResult(_percentPeakClip); 
                                _percentPeakClip = null;
                            }
                            if (_percentTotalClip == null)
                                _percentTotalClip = GetDependentResult("PercentTotalClipBasedOnBeamWidthBasis");
                            break;

                        // PercentOfPeak swaps to the peak clip. The switch has no default, so any
                        // other basis leaves the held clip result unchanged.
                        case BeamWidthBasisType.PercentOfPeak:
                              if (_percentTotalClip != null)
                            { 
                                ReleaseDependentResult(_percentTotalClip); 
                                _percentTotalClip = null;
                            }
                            if (_percentPeakClip == null)
                                _percentPeakClip = GetDependentResult("percentPeakClip");
                            break;
                    }
                }
            }
        }

        private void _settingsChangeRouter_BeamWidthBasisSettingsChange(object sender)
        {
            IManageProgrammableSettings settingsManager = (IManageProgrammableSettings)sender;
            if(settingsManager == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            // Reads the Beamwidth settings. An absent basis type entry leaves the current basis in
            // place; a present one goes through the BeamWidthType setter.
            IPersistentStateDictionary bl = settingsManager.GetSettings(ProgrammableCalculationNames.Beamwidth.ToString());

            if (bl.ContainsKey(BeamWidthBasisSettings.BeamWidthBasisType.ToString()))
                BeamWidthType = (BeamWidthBasisType)bl[BeamWidthBasisSettings.BeamWidthBasisType.ToString()];
        }
    }
}
