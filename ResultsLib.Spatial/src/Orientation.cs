/*
 * Publishes a hidden orientation value copied from one of two dependent results,
 * "OrientationLegacy" or "OrientationISO", chosen by the beam width basis held in the Beamwidth
 * settings. The first InitializeDependentResults call only finds the settings manager, registers
 * the change router and asks for a refresh. A basis change arrives through the router handler,
 * which sets BeamWidthType. The setter calls InitializeDependentResults again, and with the
 * manager now held it releases the old source, acquires the new one and copies its ISO flags.
 * Calculate then copies the source value, so a source must already be chosen.
 */
using System;
using System.Linq;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Interfaces;
using Fenreria.Shared.Routers.ResultEngine;
using EvsaLix.Configuration;
using EvsaLix.Application;

namespace ResultsLib.Spatial
{

    public class Orientation : Calculation
    {
        /// <summary>
        /// Null until the first InitializeDependentResults call; while it is null, that call takes
        /// the registration branch instead of the source-selection branch.
        /// </summary>
        private IManageProgrammableSettings _settingsManager = null;

        private readonly IResult _orientation;

        private IResult _dependentOrientation; // The _orientation is dependent on one of the _dependentOrientations, which one depends on the Beamwidth basis
        private BeamWidthBasisType _beamWidthType = BeamWidthBasisType.SecondMoment; // The type of Beamwidth calculation used. The orientation depends on the beamwidth calculation choosen. 

        // SettingsChangeRouter
        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();

        /// <summary>
        /// Serializes InitializeDependentResults. A C# lock is reentrant, so the same thread may
        /// enter it again through the BeamWidthType setter.
        /// </summary>
        private readonly object _calculateLock = new object();

        public Orientation()
        {
            Name = "Orientation_DoesNotForceOffAxis";
            DefaultGroup = "spatial";

            _orientation = AddResult("Orientation_DoesNotForceOffAxis", ResultType.Value);
            _orientation.Hide();

            // Beam width basis changes reach this object only through this handler, which is
            // registered with the settings manager in InitializeDependentResults.
            _settingsChangeRouter.BeamWidthBasisSettingsChange += _settingsChangeRouter_BeamWidthBasisSettingsChange;
        }

        public override void Dispose()
        {
            // Detaches the router that was registered in InitializeDependentResults before the
            // base class disposes.
            _settingsManager.RemoveCallback(_settingsChangeRouter);

            base.Dispose();
        }

        private void _settingsChangeRouter_BeamWidthBasisSettingsChange(object sender)
        {
            IManageProgrammableSettings settingsManager = (IManageProgrammableSettings)sender;
            if(settingsManager == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            // Reads the settings stored under the Beamwidth calculation name; when they have no
            // basis type entry, the current basis is kept.
            IPersistentStateDictionary bl = settingsManager.GetSettings(ProgrammableCalculationNames.Beamwidth.ToString());

            if (bl.ContainsKey(BeamWidthBasisSettings.BeamWidthBasisType.ToString()))
                BeamWidthType = (BeamWidthBasisType)bl[BeamWidthBasisSettings.BeamWidthBasisType.ToString()];
        }

        public BeamWidthBasisType BeamWidthType 
        { 
            get
            {
                return _beamWidthType;
            }

            set
            {
                // The early return needs both an unchanged value and a chosen source, so the first
                // assignment still selects a source even when it equals the SecondMoment default.
                if (_beamWidthType == value && _dependentOrientation != null) // Must initialize the dependent results to start with
                    return;

                _beamWidthType = value;

                InitializeDependentResults();
                _upToDate = false;
            }
        }

        public override void InitializeDependentResults()
        {
            lock (_calculateLock)
            {
                if (_settingsManager == null)
                {
                    // The manager is looked up on the engine by name and must implement
                    // IManageProgrammableSettings; a missing one throws.
                    _settingsManager = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.ResultSettingsManager.ToString());
                    if (_settingsManager == null)
                        { throw new InvalidOperationException(Name + " calculation is unable to find the result settings"); }

                    if (!_settingsManager.AddCallback(_settingsChangeRouter))
                    { throw new InvalidOperationException(Name + " calculation failed to register for settings change events"); }

                    // Only asks the manager to refresh this router; source selection happens on a
                    // later call, when BeamWidthType is set.
                    _settingsManager.EventRefresh(_settingsChangeRouter);
                }
                else
                {

                    if (_dependentOrientation != null)
                    {
                        // The previous source is released before another is acquired, so at most
                        // one dependent orientation is held.
                        ReleaseDependentResult(_dependentOrientation);
                        _dependentOrientation = null;
                    }

                    // re-Initialize
                    switch(_beamWidthType)
                    {
                        // Four basis types use the legacy calculation; any other value, including
                        // the SecondMoment default and PercentIntegratedLine, takes the ISO one.
                        case BeamWidthBasisType.PercentIntegrated:
                        case BeamWidthBasisType.D4Sigma:
                        case BeamWidthBasisType.D4SigmaLine:
                        case BeamWidthBasisType.PercentOfPeak:
                            _dependentOrientation = GetDependentResult("OrientationLegacy");
                            break;

                        default:
                            _dependentOrientation = GetDependentResult("OrientationISO");
                            break;
                    }

                    // set the ISO information from the dependent result
                    _orientation.ISO = _dependentOrientation.ISO;
                    // Copies the ISO flag and reference so this result reports the same standard
                    // as its current source.
                    _orientation.ISOReference = _dependentOrientation.ISOReference;
                }
            }
        }

        public override void Calculate()
        {
            // Requires a source chosen by InitializeDependentResults; the value is passed through
            // unchanged.
            _orientation.Value = _dependentOrientation.Value;
        }
    }
}
