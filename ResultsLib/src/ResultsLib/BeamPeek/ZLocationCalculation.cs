/*
 * Publishes the z location read from the current frame's metadata as a distance result, or clears
 * it when none is found. ReceiveData stores the frame and Calculate reads it, so ReceiveData must
 * run first for each frame.
 */
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;

namespace ResultsLib.BeamPeek
{
    /// <summary>
    /// Publishes the current frame's z location metadata as a scalar result.
    /// </summary>
    public class ZLocationCalculation : Calculation
    {
        private readonly IResult _zLocResult;
        private IFrame _currentFrame;

        public ZLocationCalculation()
        {
            DefaultGroup = "Frame (Quantitative)";
            _zLocResult = AddResult("zlocation", ResultType.Distance);
            _zLocResult.ISO = false;
        }

        public override void Calculate()
        {
            // The as cast yields null for frames that carry no metadata, which the check below
            // treats like a missing key.
            var metadata = _currentFrame as IFrameMetadata;
            try
            {
                // A frame with no z metadata clears the result instead of keeping the last frame's
                // value.
                if (metadata == null || !metadata.TryGetMetadata(FrameMetadataKeys.ZLocation, out double zLocation))
                {
                    ClearResultValues();
                    return;
                }

                _zLocResult.Value = zLocation;
            }
            catch
            {
                // Any exception while reading metadata also leaves the result empty rather than
                // stale.
                ClearResultValues();
            }
        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _currentFrame = frame;
        }

        public override void ClearResultValues()
        {
            // Null marks that this frame has no z location.
            _zLocResult.Value = null;
            base.ClearResultValues();
        }
    }
}
