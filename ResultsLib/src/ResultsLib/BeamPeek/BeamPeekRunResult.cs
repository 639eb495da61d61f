/*
 * Builds a beam-width-versus-z curve across frames, with one point per distinct z location.
 * ReceiveData keeps the latest frame. Calculate reads that frame's ZLocation metadata and the
 * dependent BeamWidth, scales both, adds or updates a point, and publishes the sorted list through
 * the hidden BPRun result. ClearResultValues empties the accumulated run.
 */
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using System.Collections.Generic;
using System.Linq;

namespace ResultsLib.BeamPeek
{
    public class BeamPeekRunResult : Calculation, ICausticCalculation
    {
        private IResult _width;
        private IResult _run;
        private IFrame _frame;
        private double _zLocation;
        private List<CausticDataPoint> _runPoints;

        public BeamPeekRunResult()
        {
            Name = "BPRun";
            _runPoints = new List<CausticDataPoint>();
            _run = AddResult("BPRun", ResultType.XY);
            _run.Hide();
            DefaultGroup = "Frame (Quantitative)";
        }

        public override void InitializeDependentResults()
        {
            _width = GetDependentResult("BeamWidth");
        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _frame = frame;
        }

        public override void Calculate()
        {
            // Frames without ZLocation metadata add nothing and leave the published list as it
            // was.
            if (!(_frame is IFrameMetadata frameMetadata) ||
                    !frameMetadata.TryGetMetadata(FrameMetadataKeys.ZLocation, out _zLocation))
            {
                return;
            }

            var zLocationUm = _zLocation * 1000;
            // A missing width means no beam was measured, so no point is recorded for this frame.
            if (!_width.Value.HasValue)
            {
                return;
            }
            // The width is multiplied by the frame's PixelScaleXum.
            var beamWidthUm = _width.Value.GetValueOrDefault() * _frame.PixelScaleXum; 

            var foundPoint = false;
            // A repeated z location overwrites that point's width instead of adding a duplicate.
            // The match uses exact equality of the scaled z.
            for (var i = 0; i < _runPoints.Count; i++)
            {
                if (_runPoints[i].ZLocation != zLocationUm)
                {
                    continue;
                }

                foundPoint = true;
                var curPoint = _runPoints[i];
                curPoint.BeamWidth = beamWidthUm;
                _runPoints[i] = curPoint;
                break;
            }

            if (!foundPoint)
            {
                _runPoints.Add(new CausticDataPoint(zLocationUm, beamWidthUm));
            }

            // The list is re-sorted after every change, so a new point at 2000 lands between
            // existing points at 1000 and 3000.
            _runPoints = _runPoints.OrderBy(x => x.ZLocation).ToList();

            _run.OValue = _runPoints;
        }

        public override void ClearResultValues()
        {
            _runPoints.Clear();
            _run.OValue = new List<CausticDataPoint>();
        }
    }
}
