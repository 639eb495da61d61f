/*
 * Records the total power of the frame with the smallest z location seen since the last clear.
 * ReceiveData keeps the current frame. Calculate reads that frame's ZLocation metadata, skips
 * frames that lack it, and compares the value with the running minimum.
 */
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;
using BeamPeek.Interfaces.ResultEngine;
using Fenreria.Interfaces;
using Fenreria.Shared;

namespace ResultsLib.BeamPeek
{
    public class PowerAtMinumumZLocation : Calculation, ICausticCalculation
    {
        public IResult PowerAtMinimumZLocation;
        /// <summary>
        /// Starts at the largest double, so the first frame that carries a z location always
        /// becomes the minimum. ClearResultValues restores this starting value.
        /// </summary>
        private double _minZLocation = double.MaxValue;
        private IResult _totalPower;
        private IFrame _frame;

        public PowerAtMinumumZLocation()
        {
            Name = "PowerAtMinZ";
            DefaultGroup = "laser";

            PowerAtMinimumZLocation = AddResult("PowerAtMinZ", ResultType.uJ);
            PowerAtMinimumZLocation.Hide();
        }

        public override void Calculate()
        {
            if (!(_frame is IFrameMetadata frameMetadata) ||
                    !frameMetadata.TryGetMetadata(FrameMetadataKeys.ZLocation, out double z))
            {
                return;
            }

            // Only a strictly smaller z replaces the minimum: for z values 5, 3, 3, 4, the power
            // from the first frame at 3 is kept.
            if (z < _minZLocation)
            {
                _minZLocation = z;
                PowerAtMinimumZLocation.Value = _totalPower.Value;
            }
        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _frame = frame;
        }

        public override void InitializeDependentResults()
        {
            _totalPower = GetDependentResult("powerEnergyTotal_PE_");
        }

        public override void ClearResultValues()
        {
            base.ClearResultValues();
            _minZLocation = double.MaxValue;
        }
    }
}
