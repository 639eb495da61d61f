/*
 * Publishes the offsets stored in the CALIBRATION_OFFSETS settings group as three scalar results,
 * with no per-frame work. InitializeDependentResults finds the settings manager and registers a
 * router whose calibration-offset event calls OffsetsChanged. It then requests a refresh through
 * that router. OffsetsChanged is the only place these results get values, so Calculate does
 * nothing.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Linq;
// ReSharper disable ClassNeverInstantiated.Global

namespace ResultsLib.BeamPeek
{
    public class CalibrationResults : Calculation2D
    {
        private IResult _opticalX;
        private IResult _opticalY;
        private IResult _focalPlane;

        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter =
            new ProgrammableCalculationChangeRouter();

        public CalibrationResults()
        {
            DefaultGroup = "Hardware";
            Name = "Calibration result";
            _opticalX = AddResult("OpticalAxisX", ResultType.Scalar);
            _opticalY = AddResult("OpticalAxisY", ResultType.Scalar);
            _focalPlane = AddResult("FocalPlaneOffset", ResultType.Scalar);
            _settingsChangeRouter.CalibrationOffsetSettingsChange += OffsetsChanged;
        }

        /// <summary>
        /// Throws if the event comes from anything other than a settings manager, because the
        /// offsets dictionary is read from the sender.
        /// </summary>
        private void OffsetsChanged(object sender)
        {
            var offsetsMgr = sender as IManageProgrammableSettings;
            if (offsetsMgr == null)
                throw new InvalidOperationException("This event should only come from IManageProgrammableSettings");

            IPersistentStateDictionary dict = offsetsMgr.GetSettings("CALIBRATION_OFFSETS");

            // Each entry is formatted to text and parsed as a double without scaling; unlike
            // Alignment, no factor of 1000 is applied.
            try
            {
                _opticalX.Value = Double.Parse(String.Format("{0}", dict["XOFFSET"]));
                _opticalY.Value = Double.Parse(String.Format("{0}", dict["YOFFSET"]));
                _focalPlane.Value = Double.Parse(String.Format("{0}", dict["FOCALPLANEOFFSET"]));

            }
            catch
            {
                // Any failure clears all three results, including ones that parsed before the
                // failing entry, so a partial set is not shown.
                _opticalX.Value = null;
                _opticalY.Value = null;
                _focalPlane.Value = null;
            }
        }

        public override void InitializeDependentResults()
        {

            var settingsMgr = _engine.GetInterfaceX("RESULT_SETTINGS") as IManageProgrammableSettings;

            if (settingsMgr == null)
            {
                throw new InvalidOperationException(Name + " calculation is unable to find the IManageProgrammableSettings");
            }

            if (!settingsMgr.AddCallback(_settingsChangeRouter))
            {
                throw new InvalidOperationException(Name + " calculation failed to register for settings change events");
            }

            // Requests a refresh through the router registered above. Because Calculate is empty,
            // values otherwise appear only when a change event arrives.
            settingsMgr.EventRefresh(_settingsChangeRouter);
        }

        public override void Calculate()
        {
        }
    }
}
