/*
 * Computes how far the beam centroid sits from calibrated axis offsets, in pixels. The offsets
 * come from the CALIBRATION_OFFSETS settings group. They are read once in
 * InitializeDependentResults and again each time the registered router reports a
 * calibration-offset change, and both paths update foundOffsets and the scaled offsets. Calculate
 * converts the offsets using the current pixel pitch and frame height and sets pass/fail limits,
 * so it relies on InitializeDependentResults having run first.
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

namespace BeamPeek.ResultEngine
{
    public class Alignment : Calculation2D
    {
        private IResult _alignX;
        private IResult _alignY;
        private IResult _centroidX;
        private IResult _centroidY;
        private IResult _pixels;
        private IResult _height;

        private double _xOffset;
        private double _yOffset;
        /// <summary>
        /// Set true only after both offsets parse; while it is false, Calculate publishes null for
        /// both alignment results.
        /// </summary>
        private bool foundOffsets;
        private double _pixelPitch;

        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter =
            new ProgrammableCalculationChangeRouter();

        public Alignment()
        {
            DefaultGroup = "Frame (Quantitative)";
            Name = "Alignment result";
            _alignX = AddResult("XAlignment", ResultType.Scalar_nd);
            _alignY = AddResult("YAlignment", ResultType.Scalar_nd);

            _settingsChangeRouter.CalibrationOffsetSettingsChange += OffsetsChanged;
        }

        private void OffsetsChanged(object sender)
        {
            var offsetsMgr = sender as IManageProgrammableSettings;
            if (offsetsMgr == null)
                throw new InvalidOperationException("This event should only come from IManageProgrammableSettings");

            ReadCalibrationSettings(offsetsMgr);
        }

        /// <summary>
        /// foundOffsets is reset before parsing, so a missing key or unparsable text in either
        /// entry leaves it false. Each stored offset is multiplied by 1000, so 0.25 becomes 250.
        /// </summary>
        private void ReadCalibrationSettings(IManageProgrammableSettings mgr)
        {
            IPersistentStateDictionary dict = mgr.GetSettings("CALIBRATION_OFFSETS");
            foundOffsets = false;
            try
            {
                _xOffset = Double.Parse(String.Format("{0}", dict["XOFFSET"])) * 1000;
                _yOffset = Double.Parse(String.Format("{0}", dict["YOFFSET"])) * 1000;
            }
            catch
            {
                return;
            }
            foundOffsets = true;
        }

        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _pixels = GetDependentResult("frameInfoPixelScale");
            _height = GetDependentResult("frameInfoHeight");

            var settingsMgr = _engine.GetInterfaceX("RESULT_SETTINGS") as IManageProgrammableSettings;

            if (settingsMgr == null)
            {
                throw new InvalidOperationException(Name + " calculation is unable to find the IManageProgrammableSettings");
            }

            if (!settingsMgr.AddCallback(_settingsChangeRouter))
            {
                throw new InvalidOperationException(Name + " calculation failed to register for settings change events");
            }

            // Reads the settings immediately, so offsets are available before any change event
            // arrives.
            ReadCalibrationSettings(settingsMgr);

            _alignX.Max = 0;
            _alignY.Max = 0;
            _alignX.PassFailEnabled = true;
            _alignY.PassFailEnabled = true;
        }

        public override void Calculate()
        {
            _pixelPitch = _pixels.Value.Value;
            // The limits are ±500 divided by the pixel pitch, so a pitch of 5 gives a pass window
            // of -100 to 100.
            _alignX.Min = (-500.0 / _pixelPitch);
            _alignX.Max = (500.0 / _pixelPitch);
            _alignY.Min = (-500.0 / _pixelPitch);
            _alignY.Max = (500.0 / _pixelPitch);

            // X error is the offset in pixels minus the centroid. An offset of 250 at pitch 5 is
            // 50 pixels, so a centroid of 48 gives 2.
            _alignX.Value = foundOffsets ? (_xOffset / _pixelPitch) - _centroidX.Value.Value : (double?)null;
            // Y is compared against the offset mirrored about the frame height, and the difference
            // is taken as measured centroid minus expected row.
            _alignY.Value = foundOffsets ? _centroidY.Value.Value - InvertY(_yOffset / _pixelPitch) : (double?)null;
        }

        /// <summary>
        /// Mirrors a vertical coordinate about the frame height: a height of 1000 and Y of 300 give
        /// 700.
        /// </summary>
        private double InvertY(double Y)
        {
            return _height.Value.Value - Y;
        }

    }
}
